/*
 * Checks ProfileManager's saved file and its list: the built-in profiles on first start, what a
 * reload restores, recovery from a corrupt file, add, duplicate and delete, a single running
 * profile, and how GameProfile keeps its input label overrides.
 */
using System.Runtime.CompilerServices;
using Xunit;

namespace VSteerReceiver.Tests;

// ProfileManager keeps one profiles.json per user; these tests share it, so they run one at a time
// in this class, each from a known file state, in a temporary config folder (Linux reads
// XDG_CONFIG_HOME for ApplicationData).
public class ProfileTests
{
    /// <summary>
    /// A module initializer runs before any other code in the test assembly, so SavePath and every
    /// ProfileManager already see the temporary folder.
    /// </summary>
    [ModuleInitializer]
    internal static void UseTemporaryConfigFolder() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME",
        Directory.CreateTempSubdirectory("vsteer-tests").FullName);

    private static readonly string SavePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VSteerReceiver", "profiles.json");

    /// <summary>
    /// xUnit creates a new instance for each test, so each test starts with no saved file.
    /// </summary>
    public ProfileTests() { if (File.Exists(SavePath)) File.Delete(SavePath); }

    [Fact]
    public void FirstStartCreatesTheGameProfilesAndLaterStartsLoadThemWithTheLastSelection()
    {
        var first = new ProfileManager();
        Assert.Equal(7, first.Profiles.Count);
        Assert.Equal("Forza Horizon 4 / 5", first.Profiles[0].Name);
        Assert.Equal("Blank Profile", first.Profiles[6].Name);
        Assert.Same(first.Profiles[0], first.SelectedProfile);
        Assert.True(File.Exists(SavePath));

        var gta4 = first.Profiles[2];
        gta4.Mapping.Handbrake = XboxButtonTarget.DPadUp;
        first.SetActive(gta4);
        first.SelectedProfile = gta4;

        // A second manager reads the file back: the same ids in the same order, the last
        // selection, the changed mapping and the preset label, but no profile left running.
        var later = new ProfileManager();
        Assert.Equal(first.Profiles.Select(p => p.Id), later.Profiles.Select(p => p.Id));
        var loaded = later.SelectedProfile!;
        Assert.Equal(gta4.Id, loaded.Id);
        Assert.Equal(XboxButtonTarget.DPadUp, loaded.Mapping.Handbrake);
        Assert.Equal("Look Behind (R3)", loaded.GetInputName("Custom4"));
        Assert.False(loaded.IsRunning);
    }

    [Fact]
    public void ACorruptFileStartsFromTheGameProfiles()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SavePath)!);
        File.WriteAllText(SavePath, "{ not json");
        Assert.Equal(7, new ProfileManager().Profiles.Count);
        // The unreadable file is moved aside under a .bak name with its text intact, and the seven
        // built-in profiles take its place.
        var keptAside = Directory.GetFiles(Path.GetDirectoryName(SavePath)!, "profiles.json.*.bak");
        Assert.Equal("{ not json", File.ReadAllText(Assert.Single(keptAside)));
        Assert.Equal(7, new ProfileManager().Profiles.Count);
    }

    [Fact]
    public void AddDuplicateAndDeleteKeepTheListWhole()
    {
        var pm = new ProfileManager();
        Assert.Equal("Profile 8", pm.AddNew().Name);

        var src = pm.Profiles[1];
        src.Mapping.AccelBtn = XboxButtonTarget.A;
        src.SetInputName("Horn", "Honk");
        // The copy sits right after its source with " (Copy)" added. It has a new id and its own
        // MappingConfig, which holds equal values, and it keeps the same label overrides.
        var copy = pm.Duplicate(src);
        Assert.Same(copy, pm.Profiles[2]);
        Assert.Equal("Grand Theft Auto V (Copy)", copy.Name);
        Assert.NotEqual(src.Id, copy.Id);
        Assert.NotSame(src.Mapping, copy.Mapping);
        foreach (var prop in typeof(MappingConfig).GetProperties())
            Assert.Equal(prop.GetValue(src.Mapping), prop.GetValue(copy.Mapping));
        Assert.Equal("Honk", copy.GetInputName("Horn"));

        var announced = new List<GameProfile?>();
        pm.ActiveProfileChanged += announced.Add;
        pm.SetActive(copy);
        pm.Delete(copy);
        // Deleting the running profile also stops it, so listeners hear the copy and then null.
        Assert.Equal(new GameProfile?[] { copy, null }, announced);
        Assert.Null(pm.ActiveProfile);
        Assert.DoesNotContain(copy, pm.Profiles);

        // ToList takes a snapshot because Delete changes Profiles. Once the last profile goes, a
        // single "Default" profile remains, and the reload shows that it was saved.
        foreach (var p in pm.Profiles.ToList()) pm.Delete(p);
        Assert.Equal("Default", Assert.Single(pm.Profiles).Name);
        Assert.Equal("Default", Assert.Single(new ProfileManager().Profiles).Name);
    }

    [Fact]
    public void OneProfileRunsAtATime()
    {
        var pm = new ProfileManager();
        var announced = new List<GameProfile?>();
        pm.ActiveProfileChanged += announced.Add;

        pm.SetActive(pm.Profiles[0]);
        pm.SetActive(pm.Profiles[3]);
        Assert.Same(pm.Profiles[3], pm.ActiveProfile);
        Assert.Equal(new[] { false, false, false, true, false, false, false }, pm.Profiles.Select(p => p.IsRunning));

        pm.SetActive(null);
        Assert.Null(pm.ActiveProfile);
        Assert.DoesNotContain(pm.Profiles, p => p.IsRunning);
        // Switching from index 0 to index 3 announced only the new profile, with no null in
        // between. Stopping announces null.
        Assert.Equal(new[] { pm.Profiles[0], pm.Profiles[3], null }, announced);
    }

    [Fact]
    public void InputNamesHoldOnlyRealOverrides()
    {
        var p = new GameProfile();
        Assert.Equal("D-Pad Left", p.GetInputName("DpadLeft"));

        p.SetInputName("DpadLeft", "  Indicator ");
        Assert.Equal("Indicator", p.InputNames["DpadLeft"]);
        Assert.Equal("Indicator", p.GetInputName("DpadLeft"));

        // Text that trims to the built-in label, or to nothing, removes the override rather than
        // storing it.
        p.SetInputName("DpadLeft", " D-Pad Left ");
        Assert.Empty(p.InputNames);
        p.SetInputName("Horn", "Honk");
        p.SetInputName("Horn", "   ");
        Assert.Empty(p.InputNames);

        // An entry written straight into the dictionary that holds only spaces still falls back to
        // the built-in label.
        p.InputNames["Map"] = " ";
        Assert.Equal("Map", p.GetInputName("Map"));
    }
}
