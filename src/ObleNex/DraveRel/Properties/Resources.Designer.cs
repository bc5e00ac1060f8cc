namespace ObleNex.DraveRel.Properties {
    using System;

    /// <summary>
    /// Strongly typed access to the strings in Resources.resx.
    /// </summary>
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ObleNex.DraveRel.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string Connect {
            get {
                return ResourceManager.GetString("Connect");
            }
        }

        internal static string Reconnect {
            get {
                return ResourceManager.GetString("Reconnect");
            }
        }

        internal static string Connected {
            get {
                return ResourceManager.GetString("Connected");
            }
        }

        internal static string ConnectionLost {
            get {
                return ResourceManager.GetString("ConnectionLost");
            }
        }

        internal static string Notregistered {
            get {
                return ResourceManager.GetString("Notregistered");
            }
        }

        internal static string OffHours {
            get {
                return ResourceManager.GetString("OffHours");
            }
        }

        internal static string Reconnecting {
            get {
                return ResourceManager.GetString("Reconnecting");
            }
        }

        internal static string StatusReady {
            get {
                return ResourceManager.GetString("StatusReady");
            }
        }

        internal static string StatusSearching {
            get {
                return ResourceManager.GetString("StatusSearching");
            }
        }

        internal static string NonAdminFirstRun {
            get {
                return ResourceManager.GetString("NonAdminFirstRun");
            }
        }
    }
}
