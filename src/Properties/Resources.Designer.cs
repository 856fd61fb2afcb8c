namespace MPI.Properties
{
    /// <summary>
    /// Stark typisierte Ressourcenklasse für die Bilder des Programms (Properties\Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("MPI.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static System.Drawing.Bitmap quavania_galviren_sub_lines_256px
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("quavania_galviren_sub_lines_256px", resourceCulture); }
        }

        internal static System.Drawing.Bitmap transparent_loading
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("transparent_loading", resourceCulture); }
        }

        internal static System.Drawing.Bitmap DateiOpen
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("DateiOpen", resourceCulture); }
        }

        internal static System.Drawing.Bitmap speichern
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("speichern", resourceCulture); }
        }

        internal static System.Drawing.Bitmap GeneralReset
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("GeneralReset", resourceCulture); }
        }

        internal static System.Drawing.Bitmap UserLevel1
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("UserLevel1", resourceCulture); }
        }

        internal static System.Drawing.Bitmap UserLevel2
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("UserLevel2", resourceCulture); }
        }

        internal static System.Drawing.Bitmap UserLevel3
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("UserLevel3", resourceCulture); }
        }

        internal static System.Drawing.Bitmap UserLevel4
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("UserLevel4", resourceCulture); }
        }

        internal static System.Drawing.Bitmap UserLevel5
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("UserLevel5", resourceCulture); }
        }

        internal static System.Drawing.Bitmap BHelp
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("BHelp", resourceCulture); }
        }

        internal static System.Drawing.Bitmap BHelp2
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("BHelp2", resourceCulture); }
        }

        internal static System.Drawing.Bitmap ValueSimulator
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("ValueSimulator", resourceCulture); }
        }

        internal static System.Drawing.Bitmap ValueSimulator2
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("ValueSimulator2", resourceCulture); }
        }

        internal static System.Drawing.Bitmap FormDiagram
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("FormDiagram", resourceCulture); }
        }
    }
}
