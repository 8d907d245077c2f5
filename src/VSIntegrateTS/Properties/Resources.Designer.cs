namespace VSIntegrateTS.Properties {
    
    /// <summary>
    ///   The team server messages, looked up from the embedded VSIntegrateTS.Properties.Resources
    ///   (Resources.resx beside this file).
    /// </summary>
    internal static class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VSIntegrateTS.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This element is not linked to a work item.
        /// </summary>
        internal static string ELE_NO_WI_FOUND {
            get {
                return ResourceManager.GetString("ELE_NO_WI_FOUND");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The linked work item was not found; the element has not been updated.
        /// </summary>
        internal static string ELE_UPDATED_FAILED {
            get {
                return ResourceManager.GetString("ELE_UPDATED_FAILED");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The element has been updated from its work item.
        /// </summary>
        internal static string ELE_UPDATED_SUCCESS {
            get {
                return ResourceManager.GetString("ELE_UPDATED_SUCCESS");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Element
        /// </summary>
        internal static string ELE_UPDATED_TITLE {
            get {
                return ResourceManager.GetString("ELE_UPDATED_TITLE");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select a project for storing work items.
        /// </summary>
        internal static string ENTER_PROJECT_NAME {
            get {
                return ResourceManager.GetString("ENTER_PROJECT_NAME");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter the name of the Team Foundation Server.
        /// </summary>
        internal static string ENTER_TEAM_NAME {
            get {
                return ResourceManager.GetString("ENTER_TEAM_NAME");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid work item field mapping data
        /// </summary>
        internal static string INVALID_XML_DATA {
            get {
                return ResourceManager.GetString("INVALID_XML_DATA");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not connect to the server {0}.
        ///Please establish a connection to the Team Foundation Server using Team Explorer first.
        /// </summary>
        internal static string MAKE_CONNECTION_FIRST {
            get {
                return ResourceManager.GetString("MAKE_CONNECTION_FIRST");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Team Foundation Server {0} is not available.
        ///Do you want to clear the server connection stored in this model?
        /// </summary>
        internal static string TFS_CONNECTION_CLEAR_CONFIG {
            get {
                return ResourceManager.GetString("TFS_CONNECTION_CLEAR_CONFIG");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Team Foundation Server Connection
        /// </summary>
        internal static string TFS_CONNECTION_ERROR_TITLE {
            get {
                return ResourceManager.GetString("TFS_CONNECTION_ERROR_TITLE");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Team Foundation Server {0} is not available. Please check the server name and the network connection.
        /// </summary>
        internal static string TFS_CONNECTION_NOT_AVAILABLE {
            get {
                return ResourceManager.GetString("TFS_CONNECTION_NOT_AVAILABLE");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You must be connected to a Team Foundation Server project to use this command.
        /// </summary>
        internal static string TFS_MUST_BE_CONNECTED {
            get {
                return ResourceManager.GetString("TFS_MUST_BE_CONNECTED");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not Connected
        /// </summary>
        internal static string TFS_NOT_CONNECTED {
            get {
                return ResourceManager.GetString("TFS_NOT_CONNECTED");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Query Selected
        /// </summary>
        internal static string TFS_NO_QUERY_SELECTED {
            get {
                return ResourceManager.GetString("TFS_NO_QUERY_SELECTED");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Linked Query
        /// </summary>
        internal static string TFS_NO_QUERY_TITLE {
            get {
                return ResourceManager.GetString("TFS_NO_QUERY_TITLE");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select at least one query.
        /// </summary>
        internal static string TFS_ONE_QUERY_SELECTED {
            get {
                return ResourceManager.GetString("TFS_ONE_QUERY_SELECTED");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This package has no linked work item queries. Please link a query to the package first.
        /// </summary>
        internal static string TFS_REQUIRE_LINKED_QUERY {
            get {
                return ResourceManager.GetString("TFS_REQUIRE_LINKED_QUERY");
            }
        }
    }
}
