using System.Collections.Generic;
using System.Threading.Tasks;

namespace quameVik.CoreCefSharp.Menu
{
    /// <summary>
    ///     Handed in by the library's caller: maps each menu item's Name to a method and the object that holds it
    /// </summary>
    public interface IMenuObjectRepository
    {
        Dictionary<string, KeyValuePair<string, object>> MenuMethods { get; }

        string RegisterMenuName { get; }

        void UnRegister(string menuName);

        Task<bool> TryCallMethodAsync(string method, object target);
    }
}
