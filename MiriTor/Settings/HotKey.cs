using System.Windows.Input;

namespace MiriTor.Settings
{
    /// <summary>
    /// One hotkey binding: a null Key means none is set, and only active bindings are used.
    /// </summary>
    public class HotKey
    {
        public Key? Key { get; set; }
        public bool IsActive { get; set; }
        public string Name { get; set; }
    }
}
