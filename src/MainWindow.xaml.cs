/*
 * Code-behind for the main pack list window. It builds a PackViewModel, makes it the DataContext,
 * and forwards menu, button, checkbox, search and sort events to it. Handlers that install or
 * update packs first check App.IsAdministrator. In a non-elevated process they call
 * App.StartAsAdmin instead of acting. The view model holds a reference back to this window through
 * its Mainwindow property. It uses that reference to own DownloadWindow dialogs and to clear the
 * select-all checkbox whenever it rebuilds the pack list.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Navigation;
using Microsoft.Win32;
using PackManager.ViewModel;
using UIControls;
using Application = System.Windows.Application;
using TextBox = System.Windows.Controls.TextBox;

namespace PackManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region fields

        /// <summary>
        /// The single view model for the window. The same object is also the DataContext, so
        /// handlers reach it either through this field or by casting DataContext.
        /// </summary>
        private PackViewModel viewmodel;
        #endregion

        #region Constructor

        public MainWindow()
        {
            // The object initializer assigns Mainwindow only after the PackViewModel constructor
            // has run. The pack loading done inside that constructor therefore sees no window and
            // skips resetting the select-all checkbox.
            viewmodel = new PackViewModel() {Mainwindow = this};
            // DataContext is set before InitializeComponent so that the bindings created while the
            // XAML loads resolve against the view model at once.
            this.DataContext = viewmodel;
            InitializeComponent();
            // searchBox and BringToForeground rely on controls created by InitializeComponent, so
            // these calls must stay after it.
            searchBox.Focus();
            BringToForeground();

        }
        #endregion
        #region Menu Item Actions

        private void Exit_MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            App application = Application.Current as App;
            application.Shutdown();
        }

        private void InstallSelectedPacks_MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // Installing writes into the pack repository. A non-elevated process therefore calls
            // App.StartAsAdmin and does nothing more here, and the same check guards the update
            // and single-file install handlers.
            if (!App.IsAdministrator())
            {
                App application = Application.Current as App;
                application.StartAsAdmin();
            }
            else
            {
                viewmodel.PerformActionOnSelectedPacks(PackViewModel.INSTALL_ACTION_STRING);
            }
        }

        private void InstallUpdates_MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            if (!App.IsAdministrator())
            {
                App application = Application.Current as App;
                application.StartAsAdmin();
            }
            else
            {
                // PerformUpdate picks the newest installable update of each pack and installs them
                // all through one dialog.
                viewmodel.PerformUpdate();
            }
        }

        /// <summary>
        /// Called by the view model each time it rebuilds its pack list, so the header checkbox
        /// shows unchecked again, matching the freshly created rows.
        /// </summary>
        public void SetCheckBox(bool value)
        {
            SelectAllCheckBox.IsChecked = value;
        }

        private void InstallPack_MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            if (!App.IsAdministrator())
            {
                App application = Application.Current as App;
                application.StartAsAdmin();
            }
            else
            {
                // The first filter accepts both .pack and .atpack files. The chosen path goes to
                // DownloadWindow, which runs as a modal dialog owned by this window.
                var ofdPacfile = new OpenFileDialog
                {
                    Title   = "Browse for pack file",
                    DefaultExt = ".pack",
                    Filter = "Pack File (*.pack, *.atpack)|*.pack;*.atpack|All Files (*.*)|*.*"
                };

                if (ofdPacfile.ShowDialog() == true)
                {
                    var downloadwindow = new DownloadWindow(ofdPacfile.FileName) {Owner = this};
                    downloadwindow.ShowDialog();
                    // Once the dialog has closed, the list is reloaded so the newly installed pack
                    // appears with its changed action.
                    Refresh_MenuItem_OnClick(sender, e);
                }
            }
        }

        
        
        private void Refresh_MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The search text is cleared first so the rebuilt list is not filtered by an
                // earlier query.
                viewmodel.SearchText = string.Empty;
                viewmodel.RefreshViewModel();
            }
            catch (Exception ex)
            {
                // Any failure from the reload, including one raised by the repository provider, is
                // reported in a message box rather than propagating.
                MessageBox.Show(ex.Message, "PackManager - Refresh Failed");
            }
        }

        private void ResetCache_MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as PackViewModel;
            try
            {
                if (viewModel != null)
                {
                    // The wait flag is raised before the confirmation prompt and lowered in the
                    // finally block. It is therefore cleared whether the user answers No, the
                    // reset succeeds or it throws.
                    viewModel.IsWaiting = true;
                    viewModel.WaitMessage = "Reset cache is in progress...";
                    if (MessageBox.Show("Do you want to reset cache?", "PackManager - Reset cache Confirmation",
                          MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // ResetCache asks the repository provider to reset its cache and then
                        // reloads the view model's pack list.
                        viewModel.ResetCache();
                        MessageBox.Show("Reset cache Completed, Please restart Teltarex Studio for changes to take effect",
                            "PackManager");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "PackManager - Reset Cache Failed");
            }
            finally
            {
                if (viewModel != null) viewModel.IsWaiting = false;
            }
        }
        #endregion
        #region Menu Item Extra Actions
        public void BringToForeground()
        {
            // A minimized or hidden window is shown and restored first, because Activate by itself
            // does not change WindowState.
            if (WindowState == WindowState.Minimized || Visibility == Visibility.Hidden)
            {
                Show();
                WindowState = WindowState.Normal;
            }

            // According to some sources these steps gurantee that an app will be brought to foreground.
            Activate();
            Topmost = true;
            Topmost = false;
            Focus();
        }

        private void CheckUpdateButton_OnClick_MenuItem_OnClick(object 
                sender, RoutedEventArgs e)
        {
            // Clearing the search first means the packs returned by the update check are shown
            // unfiltered.
            viewmodel.SearchText = string.Empty;
            viewmodel.CheckForUpdates();
        }
        #endregion
        #region Control Events

        private void SearchTextBox_OnSearch(object sender, RoutedEventArgs e)
        {
            // The text is copied into the view model, and then both views are refreshed so
            // PackFilter and DeviceFilter run again with the new text.
            viewmodel.SearchText = searchBox.Text;
            viewmodel.RefreshPacks();
        }
       
        private void OnSort(object sender, DataGridSortingEventArgs e)
        {
            ListSortDirection sortingDirection;
            bool handled;
            var direction = e.Column.SortDirection;

            // sortbycolumn receives the column's current direction and returns the next one: none
            // or Descending gives Ascending, and Ascending gives Descending. It handles only the
            // Pack column and the device columns. For any other column handled stays false and the
            // grid sorts by itself.
            viewmodel.sortbycolumn( e.Column.SortMemberPath, direction, out sortingDirection,  out handled);
            e.Handled = handled;

            // Writing the returned direction back keeps the header arrow in step with the view
            // model's order; the grid's own sort sets the arrow itself.
            if (handled) e.Column.SortDirection = sortingDirection;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The absolute URI is passed to Process.Start so the system opens the link. Any
                // exception, for example when nothing is registered to open it, is shown to the
                // user.
                if (!string.IsNullOrEmpty(e.Uri.AbsoluteUri))
                {
                    Process.Start(e.Uri.AbsoluteUri);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        private void MainWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Ctrl+S from anywhere in the window moves focus to the search box, and either Ctrl
            // key counts.
            if (e.Key == Key.S)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (!searchBox.IsFocused)
                        searchBox.Focus();
                }
            }
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // When the menu is opened in code, PlacementTarget must be set so that Bottom
                // placement is measured from this button.
                button.ContextMenu.IsEnabled = true;
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                button.ContextMenu.IsOpen = true;
            }
           
        }

        private void OnClick_Install_Uninstall(object sender, RoutedEventArgs e)
        {
            // The pack acted on is the view model's selectedItem, which is the grid's current row.
            // With no row selected nothing happens.
            var viewModel = DataContext as PackViewModel;
            try
            {
                var item = viewModel.selectedItem;                
                if (item != null)
                {
                    viewModel.PerformAction(item);
                }                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "PackManager - Failed to Install/Uninstall pack");
            }
        }

        private void UnInstaallSelectedPacks(object sender, RoutedEventArgs e)
        {
            // The literal equals PackViewModel's uninstall action text, so the view model takes
            // its uninstall branch.
            viewmodel.PerformActionOnSelectedPacks("Uninstall");
        }

        private void SelectAllPacks_Checked(object sender, RoutedEventArgs e)
        {
            // selectAllPacks sets IsSelected on every pack in the list, including rows hidden by
            // the current filter.
            viewmodel.selectAllPacks(true);
        }

        private void SelectAllPacks_UnChecked(object sender, RoutedEventArgs e)
        {
            viewmodel.selectAllPacks(false);
        }

        private void SelectPack_Checked(object sender, RoutedEventArgs e)
        {
            // selectPack changes IsSelected on the view model's current selectedItem.
            viewmodel.selectPack(true);
        }

        private void SelectPack_UnChecked(object sender, RoutedEventArgs e)
        {
            viewmodel.selectPack(false);
        }

        private void ExpandCollapse_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the shared expanded flag and copies it into every pack row. This also flips
            // the button label between Expand All and Collapse All.
            viewmodel.expandOrCollapsePacks();
        }
    }
}
