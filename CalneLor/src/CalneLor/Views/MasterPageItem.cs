/*
 * Holds one entry's id, title, icon name, target type and switch flag as plain data.
 */
namespace CalneLor.Views
{
    public class MasterPageItem
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Icon { get; set; }
        public System.Type TargetType { get; set; }
        public bool IsSwitch { get; set; }
    }
}
