namespace SolraBex.Startup.Properties {
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the images in Resources.resx.
    /// </summary>
    internal class Resources {
        private static ResourceManager resourceMan;

        internal Resources() {
        }

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("SolraBex.Startup.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static System.Drawing.Icon cpwlogo_purple {
            get { return (System.Drawing.Icon)ResourceManager.GetObject("cpwlogo_purple", Culture); }
        }

        internal static System.Drawing.Bitmap Software_Login_Screen_logo {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Software_Login_Screen_logo", Culture); }
        }

        internal static System.Drawing.Bitmap UpdateLogo {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("UpdateLogo", Culture); }
        }
    }
}
