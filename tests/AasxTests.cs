/*
 * Tests the connection to the AASX repository, made after connecting OPC UA only. A good URL and a
 * click connect it: old files in assetDLLs are deleted, and each machine's asset bundle and DLL
 * are downloaded. A bad URL gives an error and leaves the field and the button usable again.
 */
using Assets.Scripts.Items;
using System.IO;
using System.Linq;
using Xunit;

public class AasxTests
{
    [Fact]
    public void Connect_downloads_each_machines_bundle_and_dll()
    {
        App.Connect(aasx: false);
        // A leftover DLL from an earlier run; connecting is expected to delete it.
        var stale = Path.Combine(App.Resources, "assetDLLs", "Old.dll");
        Directory.CreateDirectory(Path.GetDirectoryName(stale));
        File.WriteAllText(stale, "");
        App.Run("type AasxRepoUrl http://localhost:51310/", "click ConnectAasx");
        App.WaitFor(() => AasxRepoService.Instance._aasxRepoConnected);

        Assert.Contains("Success AASX Repo connected", App.Notifications);
        Assert.False(File.Exists(stale));
        Assert.StartsWith("prefab conveyor", File.ReadAllLines(Path.Combine(App.Resources, "assetBundles", "conveyor.unity3d"))[2]);
        Assert.True(new FileInfo(Path.Combine(App.Resources, "assetDLLs", "Conveyor.dll")).Length > 0);
        // Both conveyors share one bundle and one DLL, and their repository ids are 0 and 1 in
        // server order.
        Assert.Equal(new[] { ("Line1.Conveyor1", "0", "conveyor.unity3d", "Conveyor.dll"), ("Line1.Conveyor2", "1", "conveyor.unity3d", "Conveyor.dll") },
            AasxRepoService.Instance._aasxRepoItems.Select(r => (r.ExpiObjectName, r.AasxRepoId, r.AssetBundle, r.Dll)));
        Assert.True(App.Enabled("Design"));
    }

    [Fact]
    public void A_wrong_repository_url_is_an_error_and_unlocks_the_field()
    {
        App.Connect(aasx: false);
        App.Run("type AasxRepoUrl http://localhost:51310/nothing", "click ConnectAasx");
        App.WaitFor(() => App.Errors.Any());

        // The path /nothing gives a 404, and the error text carries that status.
        Assert.Contains("404", App.Errors.Single());
        Assert.True(App.Find<TMPro.TMP_InputField>("AasxRepoUrl").interactable);
        Assert.True(App.Enabled("ConnectAasx"));
        Assert.False(App.Enabled("Design"));
    }
}
