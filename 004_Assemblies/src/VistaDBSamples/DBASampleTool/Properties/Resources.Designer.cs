using System.Drawing;
using System.Resources;

namespace DBASampleTool.Properties
{
    internal static class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                    resourceManager = new ResourceManager("DBASampleTool.Properties.Resources", typeof(Resources).Assembly);
                return resourceManager;
            }
        }

        internal static Bitmap clrProc_icon1 { get { return (Bitmap)ResourceManager.GetObject("clrProc_icon1"); } }
        internal static Bitmap column_icon { get { return (Bitmap)ResourceManager.GetObject("column_icon"); } }
        internal static Bitmap config_save { get { return (Bitmap)ResourceManager.GetObject("config_save"); } }
        internal static Bitmap constraint { get { return (Bitmap)ResourceManager.GetObject("constraint"); } }
        internal static Bitmap drop_clrProc_icon { get { return (Bitmap)ResourceManager.GetObject("drop_clrProc_icon"); } }
        internal static Bitmap drop_column_icon { get { return (Bitmap)ResourceManager.GetObject("drop_column_icon"); } }
        internal static Bitmap drop_view_bmp { get { return (Bitmap)ResourceManager.GetObject("drop_view_bmp"); } }
        internal static Bitmap index_icon { get { return (Bitmap)ResourceManager.GetObject("index_icon"); } }
        internal static Bitmap refresh { get { return (Bitmap)ResourceManager.GetObject("refresh"); } }
        internal static Bitmap table_icon { get { return (Bitmap)ResourceManager.GetObject("table_icon"); } }
        internal static Bitmap trigger { get { return (Bitmap)ResourceManager.GetObject("trigger"); } }
        internal static Bitmap v_close_database { get { return (Bitmap)ResourceManager.GetObject("v_close_database"); } }
        internal static Bitmap v_new_database { get { return (Bitmap)ResourceManager.GetObject("v_new_database"); } }
        internal static Bitmap v_new_sql { get { return (Bitmap)ResourceManager.GetObject("v_new_sql"); } }
        internal static Bitmap v_open_database { get { return (Bitmap)ResourceManager.GetObject("v_open_database"); } }
        internal static Bitmap v_open_sql { get { return (Bitmap)ResourceManager.GetObject("v_open_sql"); } }
        internal static Bitmap v_save_sql { get { return (Bitmap)ResourceManager.GetObject("v_save_sql"); } }
        internal static Bitmap view_bmp { get { return (Bitmap)ResourceManager.GetObject("view_bmp"); } }
    }
}
