namespace InstrumentManager.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public class Options {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Options() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("InstrumentManager.Properties.Options", typeof(Options).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        /// <summary>
        ///   Overwrites the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to VjAyAAAAAHxueW6OblKklaJ5pzYCXEd1aTbD8mhEauETN20dJWPJkJrYRRuKbSS5HgWcsKJO/ljpQUQJguSg0QznMOvx
        ///   xKVvviTNMNx77erQwW5m7b+0ufWDLPkEDA3FtISKoOEs2tZ3a+zr0tgopYaHVX9iJTnFljPt6AsdloCyYoJuu2r71liVH4PkX6fy
        ///   NFGYXlSfY0p9JfBQitMfM35/Fsnv5jQHNyweJuHQr6PVfl4uyq7o3HWlwJ8Q71j2ASVzBZV56SOd6G9v6EPWRjGBYJfWq0Ig
        ///   +Pp+gHP8HVHjPp5kpSRxs+CGwjiBI+jQLYYDTMJG6sOd5BXVz3Qw8wmy1PttwL4/5G2IqpmG8u4w3too1tP6l2skrBOfW+0P
        ///   GRnHYL3Oe+aKKElp1NCN4aDBQsKFlR9NvJjVVxC1wc/xa0lF3EuRpjKQDyQ1aXD6m5zh7zk5T56mAHPOAUy+5j/xPtK6qe3t
        ///   bVnQvYrM4SErQDPs+0EHaboMG4vY
        ///   [rest of string was truncated]&quot;;.
        /// </summary>
        public static string alib {
            get {
                return ResourceManager.GetString("alib", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to V6gPAAAAAL4RG/Ss1BIqyzyhxKFb9o7LefPL4JQKNb2eRIDW/2yrRmTsTgMWt+Fbo793VKLcIBp4JR3TCmhZ
        ///   Ms9EyRFvXhGjaqjx2I+19D+VG0drhqey34XLtDU7Dwa5h8iqzCigPNdiJXt7m5UCrDujUnJZpHB/XYjbnSRp+b5y4FvU8WsA
        ///   MS8Knhys/TzUrAgfna65cBi93khO1Pq96oxN4ThXHPdO1wDr9DS1B/wpBp9eL8CxGoR7bDMzORfE2q9NhPTVL990x7G/4yTg
        ///   SNjj/5YEjt5nCoK6pWDOWlTsa+Y6C6R0G5inW4HvBQXFyA/3fgVmpyqy7LKPEJX4II2clpMHBVyhwKlmSgdQ3Bh+w5U9HFxt
        ///   dl+EMpaiLBs7EstWuUhiR9+GKJurMRrjY7yLtED/3Av+cepyLuTSqCPQES1qH1nul3zrRWzmB4Cdr8eSnaPYpU4Y8L6bffn2
        ///   79kyojagxS8ZuO7wnc1zySQI6Xl+RMm7lJsYwRez7OZMDpg+cv509QI=
        ///   [rest of string was truncated]&quot;;.
        /// </summary>
        public static string Cdig {
            get {
                return ResourceManager.GetString("Cdig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to V6YlAAAAAHt/liAUZbA+Rm1XvIeKOJ7ptLz14bxox5eokcg2IXPctKs1FdddVYC9PRAKd/n3t7iYfcLSFHwBGxS22TIG
        ///   EnM5NQLnrhQrGCFCheSJT9UKLpDYE9cG/W4KI/hRTFVrm1bhCKTeioYTLJv2/+bM34f9I5Cyvw7vwX5Osd3Nfg3cL4LO3i1+
        ///   WbbWn8lEv1HBwgUQv0InLMsOD4GGgQOISjWrVATymXSoXI7ntVi1IZU6RGXnQlWo8g63h6zbFcrpON0J9Hjbm1tAph8Pjq9K
        ///   Bv0S5aki0llQyMR16rYoYa+BJCZZngH/Rj8kkokSZQEIKrY13vF3PW34gFjwOz0Z/ZBUujSGBYhR7dVodJL9jqcxyv0Azc/c
        ///   dfJ65MwRxTii1tmtyeN7V4zBi4HD+Szn8KfYb4dMtldnV89u0R+jsmxv
        ///   [rest of string was truncated]&quot;;.
        /// </summary>
        public static string opsb {
            get {
                return ResourceManager.GetString("opsb", resourceCulture);
            }
        }
    }
}
