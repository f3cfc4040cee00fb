/*
 * Keeps the observable list of game profiles and persists it as JSON under the user's application
 * data folder, writing enums by name. The constructor loads the file, seeds seven built-in
 * profiles when nothing was loaded, then restores the last selection. Two separate pointers are
 * kept: SelectedProfile is flagged with IsLastSelected and saved whenever it is set, while
 * ActiveProfile is marked with IsRunning and announced through ActiveProfileChanged. Every
 * operation that changes the list or the selection writes the whole list to disk at once, and
 * storage failures are swallowed.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VSteerReceiver
{
    public class ProfileManager
    {
        /// <summary>
        /// Resolved once per process; Save creates the VSteerReceiver folder on each call, so a
        /// deleted folder is recreated on the next write.
        /// </summary>
        private static readonly string SavePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "VSteerReceiver", "profiles.json");

        /// <summary>
        /// The same instances are serialized directly, so list order is file order; the collection
        /// is only mutated in place and never replaced, so anything bound to it sees every change.
        /// </summary>
        public ObservableCollection<GameProfile> Profiles { get; } = new();

        private GameProfile? _selectedProfile;
        /// <summary>
        /// Changed only through SetActive, which also keeps the IsRunning flags in step.
        /// </summary>
        public GameProfile? ActiveProfile   { get; private set; }
        public GameProfile? SelectedProfile 
        { 
            get => _selectedProfile; 
            // Setting a profile leaves exactly that one flagged among Profiles, while setting null
            // clears every flag; each set writes the file, even when the value is unchanged.
            set 
            {
                _selectedProfile = value;
                // Update Last Selected flag
                foreach (var p in Profiles) p.IsLastSelected = false;
                if (_selectedProfile != null) _selectedProfile.IsLastSelected = true;
                Save();
            }
        }

        /// <summary>
        /// Raised by SetActive with the new profile or null, including when Delete clears the
        /// active profile.
        /// </summary>
        public event Action<GameProfile?>? ActiveProfileChanged;

        public ProfileManager()
        {
            // Load runs first, so defaults are only generated when nothing was loaded: no file, a
            // JSON null, an empty list, or an unreadable file that was moved aside.
            Load();
            if (Profiles.Count == 0)
            {
                GenerateDefaultProfiles();
                Save(); // Save the newly generated defaults right away
            }
            // Default to last selected or first profile
            SelectedProfile = Profiles.FirstOrDefault(p => p.IsLastSelected) ?? Profiles[0];
        }

        /// <summary>
        /// Builds the seven built-in profiles in a fixed order, each overriding selected mapping
        /// fields; any field not assigned keeps whatever value a new GameProfile's Mapping starts
        /// with, and InputNames gives display labels keyed by the custom property's name, such as
        /// "Custom1".
        /// </summary>
        private void GenerateDefaultProfiles()
        {
            // 1. Forza Horizon 4 / 5
            var fh5 = new GameProfile { Name = "Forza Horizon 4 / 5" };
            var fh5M = fh5.Mapping;
            fh5M.Steer = XboxAxisTarget.LeftThumbX;
            fh5M.AxisY = XboxAxisTarget.LeftThumbY;
            fh5M.LookX = XboxAxisTarget.RightThumbX;
            fh5M.LookY = XboxAxisTarget.RightThumbY;
            fh5M.AccelAxis = XboxAxisTarget.RightTrigger;
            fh5M.BrakeAxis = XboxAxisTarget.LeftTrigger;
            fh5M.Handbrake = XboxButtonTarget.A;
            fh5M.Camera = XboxButtonTarget.RB;
            fh5M.Horn = XboxButtonTarget.RightThumb;
            fh5M.Enter = XboxButtonTarget.X;
            fh5M.Map = XboxButtonTarget.Back;
            fh5M.Menu = XboxButtonTarget.Start;
            fh5M.DpadLeft = XboxButtonTarget.DPadLeft;
            fh5M.DpadRight = XboxButtonTarget.DPadRight;
            fh5M.Custom1 = XboxButtonTarget.Y;        // Rewind
            fh5M.Custom2 = XboxButtonTarget.LB;       // Clutch
            fh5M.Custom3 = XboxButtonTarget.B;        // Shift up
            fh5.InputNames["Custom1"] = "Rewind (Y)";
            fh5.InputNames["Custom2"] = "Clutch (LB)";
            fh5.InputNames["Custom3"] = "Shift Up (B)";
            Profiles.Add(fh5);

            // 2. Grand Theft Auto V
            var gta5 = new GameProfile { Name = "Grand Theft Auto V" };
            var gta5M = gta5.Mapping;
            gta5M.Steer = XboxAxisTarget.LeftThumbX;
            gta5M.AxisY = XboxAxisTarget.LeftThumbY;
            gta5M.LookX = XboxAxisTarget.RightThumbX;
            gta5M.LookY = XboxAxisTarget.RightThumbY;
            gta5M.AccelAxis = XboxAxisTarget.RightTrigger;
            gta5M.BrakeAxis = XboxAxisTarget.LeftTrigger;
            gta5M.Handbrake = XboxButtonTarget.RB;
            gta5M.Horn = XboxButtonTarget.LeftThumb;
            gta5M.Camera = XboxButtonTarget.Back;
            gta5M.Enter = XboxButtonTarget.Y;
            gta5M.Map = XboxButtonTarget.Start;
            gta5M.Menu = XboxButtonTarget.Start;
            gta5M.DpadLeft = XboxButtonTarget.DPadLeft;
            gta5M.DpadRight = XboxButtonTarget.DPadRight;
            gta5M.Custom1 = XboxButtonTarget.A;
            gta5M.Custom2 = XboxButtonTarget.X;
            gta5M.Custom3 = XboxButtonTarget.B;
            gta5M.Custom4 = XboxButtonTarget.RightThumb;
            gta5.InputNames["Custom1"] = "Duck (A)";
            gta5.InputNames["Custom2"] = "Weapon (X)";
            gta5.InputNames["Custom3"] = "Cinematic (B)";
            gta5.InputNames["Custom4"] = "Look Behind (R3)";
            Profiles.Add(gta5);

            // 3. Grand Theft Auto IV
            var gta4 = new GameProfile { Name = "Grand Theft Auto IV" };
            var gta4M = gta4.Mapping;
            gta4M.Steer = XboxAxisTarget.LeftThumbX;
            gta4M.AxisY = XboxAxisTarget.LeftThumbY;
            gta4M.LookX = XboxAxisTarget.RightThumbX;
            gta4M.LookY = XboxAxisTarget.RightThumbY;
            gta4M.AccelAxis = XboxAxisTarget.RightTrigger;
            gta4M.BrakeAxis = XboxAxisTarget.LeftTrigger;
            gta4M.Handbrake = XboxButtonTarget.A;
            gta4M.Horn = XboxButtonTarget.LeftThumb;
            gta4M.Camera = XboxButtonTarget.Back;
            gta4M.Enter = XboxButtonTarget.Y;
            gta4M.Map = XboxButtonTarget.Start;
            gta4M.Menu = XboxButtonTarget.Start;
            gta4M.Custom1 = XboxButtonTarget.B;
            gta4M.Custom2 = XboxButtonTarget.X;
            gta4M.Custom3 = XboxButtonTarget.LB;
            gta4M.Custom4 = XboxButtonTarget.RightThumb;
            gta4.InputNames["Custom1"] = "Cinematic (B)";
            gta4.InputNames["Custom2"] = "Weapon (X)";
            gta4.InputNames["Custom3"] = "Fire Weapon (LB)";
            gta4.InputNames["Custom4"] = "Look Behind (R3)";
            Profiles.Add(gta4);

            // 4. Need For Speed (Heat / Unbound)
            var nfs = new GameProfile { Name = "Need For Speed (Heat/Unbound)" };
            var nfsM = nfs.Mapping;
            nfsM.Steer = XboxAxisTarget.LeftThumbX;
            nfsM.AxisY = XboxAxisTarget.LeftThumbY;
            nfsM.LookX = XboxAxisTarget.RightThumbX;
            nfsM.LookY = XboxAxisTarget.RightThumbY;
            nfsM.AccelAxis = XboxAxisTarget.RightTrigger;
            nfsM.BrakeAxis = XboxAxisTarget.LeftTrigger;
            nfsM.Handbrake = XboxButtonTarget.X;
            nfsM.Nitro = XboxButtonTarget.A;
            nfsM.Horn = XboxButtonTarget.LeftThumb;
            nfsM.Camera = XboxButtonTarget.Y;
            nfsM.Enter = XboxButtonTarget.RB;
            nfsM.Map = XboxButtonTarget.Back;
            nfsM.Menu = XboxButtonTarget.Start;
            nfsM.DpadLeft = XboxButtonTarget.DPadLeft;
            nfsM.DpadRight = XboxButtonTarget.DPadRight;
            nfsM.Custom1 = XboxButtonTarget.LB;       // Gear Down
            nfsM.Custom2 = XboxButtonTarget.B;        // Cancel
            nfs.InputNames["Custom1"] = "Gear Down (LB)";
            nfs.InputNames["Custom2"] = "Cancel/B (B)";
            Profiles.Add(nfs);

            // 5. The Crew Motorfest
            var motorfest = new GameProfile { Name = "The Crew Motorfest" };
            var mftM = motorfest.Mapping;
            mftM.Steer = XboxAxisTarget.LeftThumbX;
            mftM.AxisY = XboxAxisTarget.LeftThumbY;
            mftM.LookX = XboxAxisTarget.RightThumbX;
            mftM.LookY = XboxAxisTarget.RightThumbY;
            mftM.AccelAxis = XboxAxisTarget.RightTrigger;
            mftM.BrakeAxis = XboxAxisTarget.LeftTrigger;
            mftM.Handbrake = XboxButtonTarget.X;
            mftM.Nitro = XboxButtonTarget.A;
            mftM.Horn = XboxButtonTarget.LeftThumb;
            mftM.Camera = XboxButtonTarget.RB;
            mftM.Enter = XboxButtonTarget.Y;
            mftM.Map = XboxButtonTarget.Back;
            mftM.Menu = XboxButtonTarget.Start;
            mftM.DpadLeft = XboxButtonTarget.DPadLeft;
            mftM.DpadRight = XboxButtonTarget.DPadRight;
            mftM.Custom1 = XboxButtonTarget.RightThumb; // Look Behind
            mftM.Custom2 = XboxButtonTarget.LB;         // Quick Menu
            mftM.Custom3 = XboxButtonTarget.B;          // Cancel
            motorfest.InputNames["Custom1"] = "Look Behind (R3)";
            motorfest.InputNames["Custom2"] = "Quick Menu (LB)";
            motorfest.InputNames["Custom3"] = "Cancel (B)";
            Profiles.Add(motorfest);

            // 6. Cyberpunk 2077
            var cp77 = new GameProfile { Name = "Cyberpunk 2077" };
            var cp77M = cp77.Mapping;
            cp77M.Steer = XboxAxisTarget.LeftThumbX;
            cp77M.AxisY = XboxAxisTarget.LeftThumbY;
            cp77M.LookX = XboxAxisTarget.RightThumbX;
            cp77M.LookY = XboxAxisTarget.RightThumbY;
            cp77M.AccelAxis = XboxAxisTarget.RightTrigger;
            cp77M.BrakeAxis = XboxAxisTarget.LeftTrigger;
            cp77M.Handbrake = XboxButtonTarget.A;
            cp77M.Horn = XboxButtonTarget.LeftThumb;
            cp77M.Camera = XboxButtonTarget.DPadRight; // Camera switching
            cp77M.Enter = XboxButtonTarget.X;
            cp77M.Map = XboxButtonTarget.Back;
            cp77M.Menu = XboxButtonTarget.Start;
            cp77M.DpadLeft = XboxButtonTarget.DPadLeft;
            cp77M.Custom1 = XboxButtonTarget.RB;
            cp77M.Custom2 = XboxButtonTarget.B;
            cp77M.Custom3 = XboxButtonTarget.Y;
            cp77.InputNames["Custom1"] = "Vehicle Combat (RB)";
            cp77.InputNames["Custom2"] = "Exit / Cancel (B)";
            cp77.InputNames["Custom3"] = "Draw Weapon (Y)";
            Profiles.Add(cp77);

            // 7. Blank Profile (keeps the mapping defaults)
            var universal = new GameProfile { Name = "Blank Profile" };
            Profiles.Add(universal);
        }

        public GameProfile AddNew()
        {
            // The name comes from the current count and is not checked for uniqueness: with three
            // profiles, deleting one and adding one yields "Profile 3" again.
            var p = new GameProfile { Name = $"Profile {Profiles.Count + 1}" };
            Profiles.Add(p);
            Save();
            return p;
        }

        public GameProfile Duplicate(GameProfile src)
        {
            var copy = src.Clone();
            // If src is not in the list, IndexOf returns -1, so the copy is inserted at index 0.
            var idx  = Profiles.IndexOf(src);
            Profiles.Insert(idx + 1, copy);
            Save();
            return copy;
        }

        public void Delete(GameProfile profile)
        {
            // The active profile is cleared before removal, so its IsRunning flag is reset and
            // listeners get null while it is still in the list.
            if (ActiveProfile == profile) SetActive(null);
            Profiles.Remove(profile);
            // Keeps the list from ever ending up empty, which the constructor's Profiles[0] and
            // the UI rely on after startup.
            if (Profiles.Count == 0)
                Profiles.Add(new GameProfile { Name = "Default" });
            Save();
        }

        public void SetActive(GameProfile? profile)
        {
            // Passing the current active profile clears and then resets its flag, leaving it true,
            // and still raises the event.
            if (ActiveProfile != null) ActiveProfile.IsRunning = false;
            ActiveProfile = profile;
            if (ActiveProfile != null) ActiveProfile.IsRunning = true;
            ActiveProfileChanged?.Invoke(profile);
        }

        public void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SavePath)!);
                var opts = new JsonSerializerOptions
                {
                    WriteIndented = true,
                    Converters    = { new JsonStringEnumConverter() }
                };
                // The whole collection is rewritten on every call; Load uses the same string-enum
                // converter, so both must stay in step or the enum values will not read back.
                File.WriteAllText(SavePath, JsonSerializer.Serialize(Profiles, opts));
            }
            catch { /* storage errors are non-fatal */ }
        }

        /// <summary>
        /// Appends to Profiles rather than replacing it, and is only called from the constructor
        /// while the list is still empty.
        /// </summary>
        private void Load()
        {
            try
            {
                if (!File.Exists(SavePath)) return;
                var opts = new JsonSerializerOptions
                    { Converters = { new JsonStringEnumConverter() } };
                var list = JsonSerializer.Deserialize<System.Collections.Generic.List<GameProfile>>(
                    File.ReadAllText(SavePath), opts);
                // A file holding the JSON literal null deserializes to null, which is treated like
                // a missing file.
                if (list == null) return;
                foreach (var p in list) Profiles.Add(p);
            }
            catch
            {
                // The file exists but can't be read or parsed: it is moved aside, so the defaults
                // saved next don't overwrite the user's profiles.
                try { File.Move(SavePath, $"{SavePath}.{DateTime.Now:yyyyMMddHHmmss}.bak"); } catch { }
            }
        }
    }
}
