// What WinUI generates as Main for the head (WinUI/App.xaml): start the app on this thread.
Microsoft.UI.Xaml.Application.Start(_ => new AltaVex.Maui.WinUI.App());
