namespace MPI
{
    /// <summary>
    /// Stark typisierte Ressourcenklasse für LanguagueResource.resx.
    /// </summary>
    internal class LanguagueResource
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal LanguagueResource()
        {
        }

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("MPI.LanguagueResource", typeof(LanguagueResource).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string StringEmpty
        {
            get { return ResourceManager.GetString("StringEmpty", resourceCulture); }
        }
    }
}
