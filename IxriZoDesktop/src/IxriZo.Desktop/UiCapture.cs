using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using IxriZo.Desktop.ViewModels;

namespace IxriZo.Desktop;

/// <summary>
/// UI design capture (WISEWIZARD_CAPTURE_UI): opens each page in turn, writes a PNG of the
/// window for it into the capture folder, then shuts the app down.
/// </summary>
public static class UiCapture
{
    private static readonly TimeSpan PageLoadTime = TimeSpan.FromSeconds(2);

    public static async Task RunAsync(Window window, IServiceProvider services, string directory)
    {
        Directory.CreateDirectory(directory);
        var mainShell = services.GetRequiredService<MainShellViewModel>();

        foreach (var page in mainShell.Pages)
        {
            mainShell.NavigateCommand.Execute(page);

            // Give the page time to load its data, then let layout and rendering settle.
            await Task.Delay(PageLoadTime);
            // This await ends only after the dispatcher has handled its higher-priority work, such
            // as layout and render.
            await window.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.ApplicationIdle);

            // Uses 96 DPI and the window's logical size, so the PNG is at logical size on any
            // display. Casting drops fractional pixels.
            var bitmap = new RenderTargetBitmap(
                (int)window.ActualWidth, (int)window.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(window);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            // "Smart Scan" becomes SmartScan.png; a file from an earlier run is overwritten.
            using var file = File.Create(Path.Combine(directory, page.Title.Replace(" ", "") + ".png"));
            encoder.Save(file);
        }

        // Runs only after every page has been captured.
        Application.Current.Shutdown();
    }
}
