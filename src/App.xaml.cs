using System.Windows;

namespace VSteerReceiver;

public partial class App : Application { }
