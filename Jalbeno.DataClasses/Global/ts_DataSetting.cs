using System.Linq;
using Jalbeno.DataClasses.Connection;

namespace Jalbeno.DataClasses.Global
{
    /// <summary>
    /// A stored setting: the value of an item of a module, for an owner (e.g. a user id).
    /// </summary>
    public partial class ts_DataSetting : ts_DataClass
    {
        public int SettingId { get; set; }
        public string Module { get; set; }
        public string Item { get; set; }
        public string Owner { get; set; }
        public string Value { get; set; }
    }

    public partial class ts_DataSetting_C : ts_DataCollection<ts_DataSetting>
    {
        public ts_DataSetting_C(TsDBA connection, string module, string item, string owner) : base(connection)
        {
            Load("module = @p0 AND item = @p1 AND owner = @p2", module, item, owner);
        }

        /// <summary>
        /// The stored value, or <paramref name="defVal"/> when none is stored.
        /// </summary>
        public static object GetGlobalSetting(string module, string item, string owner, string defVal)
        {
            return new ts_DataSetting_C(ts_evt.aktConnection, module, item, owner).FirstOrDefault()?.Value ?? defVal;
        }

        public static void SetGlobalSetting(string module, string item, string owner, string value)
        {
            var settings = new ts_DataSetting_C(ts_evt.aktConnection, module, item, owner);
            var setting = settings.FirstOrDefault() ?? settings.GetNew();
            setting.Module = module;
            setting.Item = item;
            setting.Owner = owner;
            setting.Value = value;
            setting.Save();
        }
    }
}
