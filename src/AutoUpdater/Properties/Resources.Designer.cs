namespace AutoUpdater.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("AutoUpdater.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string Downloading
        {
            get
            {
                return ResourceManager.GetString("Downloading", resourceCulture);
            }
        }

        internal static string ErrFileNotfound
        {
            get
            {
                return ResourceManager.GetString("ErrFileNotfound", resourceCulture);
            }
        }

        internal static string ErrTitle
        {
            get
            {
                return ResourceManager.GetString("ErrTitle", resourceCulture);
            }
        }

        internal static string Skip
        {
            get
            {
                return ResourceManager.GetString("Skip", resourceCulture);
            }
        }

        internal static string UnableToConnect
        {
            get
            {
                return ResourceManager.GetString("UnableToConnect", resourceCulture);
            }
        }

        internal static string Update
        {
            get
            {
                return ResourceManager.GetString("Update", resourceCulture);
            }
        }

        internal static string UpdateAvailable
        {
            get
            {
                return ResourceManager.GetString("UpdateAvailable", resourceCulture);
            }
        }

        internal static string VerifyReq
        {
            get
            {
                return ResourceManager.GetString("VerifyReq", resourceCulture);
            }
        }

        internal static string ViewDetails
        {
            get
            {
                return ResourceManager.GetString("ViewDetails", resourceCulture);
            }
        }
    }
}
