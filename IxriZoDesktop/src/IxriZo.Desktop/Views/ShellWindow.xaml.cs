/*
 * Code-behind for the shell window; the constructor only loads its XAML.
 */
using System.Windows;

namespace IxriZo.Desktop.Views;

public partial class ShellWindow : Window
{
    public ShellWindow()
    {
        InitializeComponent();
    }
}
