/*
 * Holds one named game profile with its MappingConfig, custom display names for inputs, and a
 * last-selected flag. It raises change notifications for Name and IsRunning. Input names fall back
 * to built-in defaults, and SetInputName stores only names that differ from those defaults. Clone
 * makes a copy with a new Id, and IsRunning is left out of JSON.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace VSteerReceiver;

public class GameProfile : INotifyPropertyChanged
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    private string _name = "New Profile";
    public string Name { get => _name; set { _name = value; OnPropertyChanged(nameof(Name)); } }
    public MappingConfig Mapping { get; set; } = new();
    public bool IsLastSelected { get; set; }
    private bool _isRunning;
    /// <summary>
    /// Runtime-only state, so JsonIgnore keeps it out of the serialized profile.
    /// </summary>
    [JsonIgnore] public bool IsRunning { get => _isRunning; set { _isRunning = value; OnPropertyChanged(nameof(IsRunning)); } }

    public Dictionary<string, string> InputNames { get; set; } = new();

    public string GetInputName(string key)
    {
        // A stored name that is blank or only whitespace counts as missing. For example, "Horn"
        // mapped to " " still returns "Horn".
        return InputNames.TryGetValue(key, out string? n) && !string.IsNullOrWhiteSpace(n)
            ? n : GetDefaultInputName(key);
    }

    public void SetInputName(string key, string name)
    {
        // The name is trimmed before it is compared with the default. For "Steer", " Steering "
        // matches "Steering", so the key is removed and GetInputName returns the default.
        if (string.IsNullOrWhiteSpace(name) || name.Trim() == GetDefaultInputName(key))
            InputNames.Remove(key);
        else
            InputNames[key] = name.Trim();
    }

    /// <summary>
    /// A key not listed here, such as "AccelBtn", returns the key itself.
    /// </summary>
    public static string GetDefaultInputName(string key) => key switch
    {
        "Steer" => "Steering", "AxisY" => "Axis Y", "LookX" => "Look X", "LookY" => "Look Y",
        "AccelAxis" => "Accel Axis", "BrakeAxis" => "Brake Axis", "Handbrake" => "Handbrake",
        "Horn" => "Horn", "Camera" => "Camera", "DpadLeft" => "D-Pad Left", "DpadRight" => "D-Pad Right",
        "Menu" => "Menu", "Enter" => "Enter", "Map" => "Map", "Nitro" => "Nitro",
        "Custom1" => "Custom 1", "Custom2" => "Custom 2", "Custom3" => "Custom 3",
        "Custom4" => "Custom 4", "Custom5" => "Custom 5", "Custom6" => "Custom 6",
        _ => key
    };

    public GameProfile Clone()
    {
        // The dictionary is copied, so renaming inputs in the clone leaves the source unchanged.
        return new GameProfile
        {
            Id = Guid.NewGuid().ToString(),
            Name = Name + " (Copy)",
            Mapping = CloneMapping(Mapping),
            InputNames = new Dictionary<string, string>(InputNames),
            IsLastSelected = false
        };
    }

    /// <summary>
    /// Builds a new MappingConfig, so the clone does not share the source's Mapping object.
    /// </summary>
    private static MappingConfig CloneMapping(MappingConfig s) => new()
    {
        Steer = s.Steer, AxisY = s.AxisY, LookX = s.LookX, LookY = s.LookY,
        AccelAxis = s.AccelAxis, BrakeAxis = s.BrakeAxis, Handbrake = s.Handbrake,
        AccelBtn = s.AccelBtn, BrakeBtn = s.BrakeBtn,
        Horn = s.Horn, Camera = s.Camera, DpadLeft = s.DpadLeft, DpadRight = s.DpadRight,
        Menu = s.Menu, Enter = s.Enter, Map = s.Map, Nitro = s.Nitro,
        Custom1 = s.Custom1, Custom2 = s.Custom2, Custom3 = s.Custom3,
        Custom4 = s.Custom4, Custom5 = s.Custom5, Custom6 = s.Custom6
    };

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// When name is omitted, CallerMemberName supplies the calling member's name.
    /// </summary>
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
