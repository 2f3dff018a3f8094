/*
 * Static app-wide settings; lang, default 1, is the language code the pages and converters check.
 */
namespace CalneLor
{
    public partial class App
    {
        public static int lang { get; internal set; } = 1;

        public static string _phone { get; internal set; } = "5550100";

        public static int OrderDID { get; set; } = 1;
    }
}
