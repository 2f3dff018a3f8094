/*
 * CallInit runs XCT.Init; nothing initializes until some caller invokes it.
 */
namespace Xamarin.CommunityToolkit.Initializer
{
    using global::Xamarin.CommunityToolkit.Helpers;

    sealed class XCTInitCaller
    {
        public void CallInit()
        {
            XCT.Init();
        }
    }
}
