/*
 * Holds an object name and a repository id, both set at construction. Asset bundle and DLL values
 * are attached later through the setters and stay null until set.
 */
namespace Assets.Scripts.Items
{
    class AasxRepoItem
    {
        public string ExpiObjectName { get; private set; }
        /// <summary>
        /// Appends a dot to the name, so "Robot" becomes "Robot.".
        /// </summary>
        public string ExpiObjectNameForSearch { get => ExpiObjectName + "."; }
        public string AasxRepoId { get; private set; }   
        public string AssetBundle { get; private set; }
        public string Dll { get; private set; }

        public AasxRepoItem(string expiObjectName, string aasxRepoId)
        {
            ExpiObjectName = expiObjectName;
            AasxRepoId = aasxRepoId;
        }

        public void SetAssetBundle(string assetBundle)
        {
            AssetBundle = assetBundle;
        }

        public void SetDll(string dll)
        {
            Dll = dll;
        }
    }
}
