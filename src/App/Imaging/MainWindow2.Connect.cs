/*
 * Attaches the window's markup elements to named fields and event handlers as the markup is
 * loaded, and updates a progress label when a background worker completes. Connect subtracts a
 * value read from PackedDataReader at offset 4508 from each incoming connection id. The result
 * picks one of 88 cases (0 to 87), each of which casts the target to a known element type and then
 * stores it, subscribes handlers to it, or both. Any other result falls to the default case, which
 * ignores the target and sets isInitialized instead. OnWorkerCompleted reads progressLabel, and
 * that field is assigned only in case 87 of Connect.
 */
namespace App.Imaging {
    public partial class MainWindow2 : global::System.Windows.Window, global::System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// Called once for each connection point in the markup, with the element for that point as
        /// target. Each case casts target to a specific type, so a target of another type makes the
        /// cast throw InvalidCastException before anything is stored or subscribed. Each case
        /// returns at once, so one call never stores or wires more than one element.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {

            // The case is chosen by the difference, not by the raw id. If the value read at offset
            // 4508 is k, then id k+0 wires the window itself, k+3 binds SaveCmdExecuted, and k+87
            // stores progressLabel. Any id below k, or above k+87, lands in the default case.
            switch (connectionId - global::App.Imaging.PackedDataReader.ReadInt32(4508))
            {

            // The target here is the window, so Closing and Loaded are subscribed on the instance
            // the markup produced. Closing uses a CancelEventHandler, which lets Window_Closing
            // set Cancel and stop the window from closing.
            case 0:
            
            ((global::App.Imaging.MainWindow2)(target)).Closing += new global::System.ComponentModel.CancelEventHandler(this.Window_Closing);
            
            ((global::App.Imaging.MainWindow2)(target)).Loaded += new global::System.Windows.RoutedEventHandler(this.Window_Loaded);
            
            return;
            // Cases 1 to 9 each attach one handler to a CommandBinding's Executed event and keep
            // no field for it, so these bindings cannot be reached later by name from this class.
            case 1:
            
            ((global::System.Windows.Input.CommandBinding)(target)).Executed += new global::System.Windows.Input.ExecutedRoutedEventHandler(this.NewCmdExecuted);
            
            return;
            case 2:
            
            ((global::System.Windows.Input.CommandBinding)(target)).Executed += new global::System.Windows.Input.ExecutedRoutedEventHandler(this.OpenCmdExecuted);
            
            return;
            case 3:
            
            ((global::System.Windows.Input.CommandBinding)(target)).Executed += new global::System.Windows.Input.ExecutedRoutedEventHandler(this.SaveCmdExecuted);
            
            return;
            case 4:
            
            ((global::System.Windows.Input.CommandBinding)(target)).Executed += new global::System.Windows.Input.ExecutedRoutedEventHandler(this.SaveAsCmdExecuted);
            
            return;
            case 5:
            
            ((global::System.Windows.Input.CommandBinding)(target)).Executed += new global::System.Windows.Input.ExecutedRoutedEventHandler(this.PrintCmdExecuted);
            
            return;
            case 6:
            
            ((global::System.Windows.Input.CommandBinding)(target)).Executed += new global::System.Windows.Input.ExecutedRoutedEventHandler(this.CloseCmdExecuted);
            
            return;
            case 7:
            
            ((global::System.Windows.Input.CommandBinding)(target)).Executed += new global::System.Windows.Input.ExecutedRoutedEventHandler(this.HelpCmdExecuted);
            
            return;
            case 8:
            
            ((global::System.Windows.Input.CommandBinding)(target)).Executed += new global::System.Windows.Input.ExecutedRoutedEventHandler(this.UndoCmdExecuted);
            
            return;
            case 9:
            
            ((global::System.Windows.Input.CommandBinding)(target)).Executed += new global::System.Windows.Input.ExecutedRoutedEventHandler(this.RedoCmdExecuted);
            
            return;
            // From here on, some cases only store the element in a field so that other code can
            // reach it. Those fields stay null until their case has run.
            case 10:
            
            this.contentGrid = ((global::System.Windows.Controls.Grid)(target));
            
            return;
            case 11:
            
            this.MainMenu = ((global::System.Windows.Controls.Menu)(target));
            
            return;
            // The same ExportAsCmdExecuted handler is attached here to a menu item's Click and
            // again in case 73 to a toolbar button, so both paths run the same export code.
            case 12:
            
            ((global::System.Windows.Controls.MenuItem)(target)).Click += new global::System.Windows.RoutedEventHandler(this.ExportAsCmdExecuted);
            
            return;
            case 13:
            
            this.MenuSeparator = ((global::System.Windows.Controls.Separator)(target));
            
            return;
            // The element is stored as FileMenuItem and is also wired, so its Click runs
            // ExportPictureArrangement_Click.
            case 14:
            
            this.FileMenuItem = ((global::System.Windows.Controls.MenuItem)(target));
            
            this.FileMenuItem.Click += new global::System.Windows.RoutedEventHandler(this.ExportPictureArrangement_Click);
            
            return;
            // undoMenuItem and redoMenuItem are kept as fields but get no handler here. Their
            // clicks are served some other way, and the fields let code elsewhere reach these
            // items.
            case 15:
            
            this.undoMenuItem = ((global::System.Windows.Controls.MenuItem)(target));
            
            return;
            case 16:
            
            this.redoMenuItem = ((global::System.Windows.Controls.MenuItem)(target));
            
            return;
            // Cases 17 to 23 wire menu items by Click alone and keep no fields. The handler in
            // case 20 is attached again in case 74 to purchaseButton.
            case 17:
            
            ((global::System.Windows.Controls.MenuItem)(target)).Click += new global::System.Windows.RoutedEventHandler(this.QuickStartVideo_Click);
            
            return;
            case 18:
            
            ((global::System.Windows.Controls.MenuItem)(target)).Click += new global::System.Windows.RoutedEventHandler(this.SupportWebpage_Click);
            
            return;
            case 19:
            
            ((global::System.Windows.Controls.MenuItem)(target)).Click += new global::System.Windows.RoutedEventHandler(this.RegisterTurboCollage_Click);
            
            return;
            case 20:
            
            ((global::System.Windows.Controls.MenuItem)(target)).Click += new global::System.Windows.RoutedEventHandler(this.PurchaseTurboCollage_Click);
            
            return;
            case 21:
            
            ((global::System.Windows.Controls.MenuItem)(target)).Click += new global::System.Windows.RoutedEventHandler(this.CheckForUpdates_Click);
            
            return;
            case 22:
            
            ((global::System.Windows.Controls.MenuItem)(target)).Click += new global::System.Windows.RoutedEventHandler(this.Preferences_Click);
            
            return;
            case 23:
            
            ((global::System.Windows.Controls.MenuItem)(target)).Click += new global::System.Windows.RoutedEventHandler(this.AboutTurboCollage_Click);
            
            return;
            case 24:
            
            this.mainTabs = ((global::System.Windows.Controls.TabControl)(target));
            
            return;
            case 25:
            
            this.GeneralTab = ((global::System.Windows.Controls.TabItem)(target));
            
            return;
            // BrowseButton's Click runs addImagesButtonClicked. Case 70 wires a toolbar button to
            // a separate handler, addImagesButtonClickedFromToolbar.
            case 26:
            
            this.BrowseButton = ((global::System.Windows.Controls.Button)(target));
            
            this.BrowseButton.Click += new global::System.Windows.RoutedEventHandler(this.addImagesButtonClicked);
            
            return;
            // SelectionChanged fires whenever the combo's selected item changes, including changes
            // made from code, so addSampleTilePictures can also run during setup and not only on
            // user input.
            case 27:
            
            this.tileSizeCombo = ((global::System.Windows.Controls.ComboBox)(target));
            
            this.tileSizeCombo.SelectionChanged += new global::System.Windows.Controls.SelectionChangedEventHandler(this.addSampleTilePictures);
            
            return;
            case 28:
            
            this.ResetButton = ((global::System.Windows.Controls.Button)(target));
            
            this.ResetButton.Click += new global::System.Windows.RoutedEventHandler(this.removeImageButtonClicked);
            
            return;
            // fileListBox gets three handlers (Drop, KeyDown and MouseMove), so item drops, key
            // presses and mouse movement over the list are all routed to the imageBrowser_
            // handlers.
            case 29:
            
            this.fileListBox = ((global::System.Windows.Controls.ListBox)(target));
            
            this.fileListBox.Drop += new global::System.Windows.DragEventHandler(this.imageBrowser_Drop);
            
            this.fileListBox.KeyDown += new global::System.Windows.Input.KeyEventHandler(this.imageBrowser_KeyDown);
            
            this.fileListBox.MouseMove += new global::System.Windows.Input.MouseEventHandler(this.imageBrowser_MouseMove);
            
            return;
            case 30:
            
            this.StatusLabel2 = ((global::System.Windows.Controls.Label)(target));
            
            return;
            case 31:
            
            this.AdvancedTab = ((global::System.Windows.Controls.TabItem)(target));
            
            return;
            case 32:
            
            this.ModeComboBox = ((global::System.Windows.Controls.ComboBox)(target));
            
            this.ModeComboBox.SelectionChanged += new global::System.Windows.Controls.SelectionChangedEventHandler(this.changeCollageSize);
            
            return;
            case 33:
            
            ((global::System.Windows.Controls.Button)(target)).Click += new global::System.Windows.RoutedEventHandler(this.setCustomSize);
            
            return;
            // LeftAlignRadio and RightAlignRadio both subscribe only to Checked, with the same
            // changeOrientation handler. That handler is told which radio fired only through its
            // sender and arguments, and nothing is raised when a radio becomes unchecked.
            case 34:
            
            this.LeftAlignRadio = ((global::System.Windows.Controls.RadioButton)(target));
            
            this.LeftAlignRadio.Checked += new global::System.Windows.RoutedEventHandler(this.changeOrientation);
            
            return;
            case 35:
            
            this.RightAlignRadio = ((global::System.Windows.Controls.RadioButton)(target));
            
            this.RightAlignRadio.Checked += new global::System.Windows.RoutedEventHandler(this.changeOrientation);
            
            return;
            // SizeComboBox's SelectionChanged runs changeCollageType, while ModeComboBox in case
            // 32 runs changeCollageSize. Each field is wired by what the code assigns here.
            case 36:
            
            this.SizeComboBox = ((global::System.Windows.Controls.ComboBox)(target));
            
            this.SizeComboBox.SelectionChanged += new global::System.Windows.Controls.SelectionChangedEventHandler(this.changeCollageType);
            
            return;
            case 37:
            
            this.qualityPanel = ((global::System.Windows.Controls.StackPanel)(target));
            
            return;
            case 38:
            
            this.TitleLabel = ((global::System.Windows.Controls.Label)(target));
            
            return;
            case 39:
            
            this.ApplyButton = ((global::System.Windows.Controls.Button)(target));
            
            this.ApplyButton.Click += new global::System.Windows.RoutedEventHandler(this.increaseHexagonPositions);
            
            return;
            // Cases 39 to 42 attach four distinct handlers, increaseHexagonPositions,
            // decreaseHexagonPositions, fastIncreaseHexagonPositions and
            // fastDecreaseHexagonPositions, to ApplyButton, CancelButton, SaveButton and
            // ExitButton in that order.
            case 40:
            
            this.CancelButton = ((global::System.Windows.Controls.Button)(target));
            
            this.CancelButton.Click += new global::System.Windows.RoutedEventHandler(this.decreaseHexagonPositions);
            
            return;
            case 41:
            
            this.SaveButton = ((global::System.Windows.Controls.Button)(target));
            
            this.SaveButton.Click += new global::System.Windows.RoutedEventHandler(this.fastIncreaseHexagonPositions);
            
            return;
            case 42:
            
            this.ExitButton = ((global::System.Windows.Controls.Button)(target));
            
            this.ExitButton.Click += new global::System.Windows.RoutedEventHandler(this.fastDecreaseHexagonPositions);
            
            return;
            case 43:
            
            this.compressionPanel = ((global::System.Windows.Controls.StackPanel)(target));
            
            return;
            case 44:
            
            this.NameLabel = ((global::System.Windows.Controls.Label)(target));
            
            return;
            // ThemeBrowseButton and LanguageButton in case 49 share increaseRowCount.
            // ThemeResetButton and LanguageResetButton share decreaseRowCount. A change to either
            // handler affects both pairs of buttons.
            case 45:
            
            this.ThemeBrowseButton = ((global::System.Windows.Controls.Button)(target));
            
            this.ThemeBrowseButton.Click += new global::System.Windows.RoutedEventHandler(this.increaseRowCount);
            
            return;
            case 46:
            
            this.ThemeResetButton = ((global::System.Windows.Controls.Button)(target));
            
            this.ThemeResetButton.Click += new global::System.Windows.RoutedEventHandler(this.decreaseRowCount);
            
            return;
            case 47:
            
            this.metadataPanel = ((global::System.Windows.Controls.StackPanel)(target));
            
            return;
            case 48:
            
            this.PathLabel = ((global::System.Windows.Controls.Label)(target));
            
            return;
            case 49:
            
            this.LanguageButton = ((global::System.Windows.Controls.Button)(target));
            
            this.LanguageButton.Click += new global::System.Windows.RoutedEventHandler(this.increaseRowCount);
            
            return;
            case 50:
            
            this.LanguageResetButton = ((global::System.Windows.Controls.Button)(target));
            
            this.LanguageResetButton.Click += new global::System.Windows.RoutedEventHandler(this.decreaseRowCount);
            
            return;
            case 51:
            
            this.layoutPanel = ((global::System.Windows.Controls.StackPanel)(target));
            
            return;
            case 52:
            
            this.CellSizeComboBox = ((global::System.Windows.Controls.ComboBox)(target));
            
            this.CellSizeComboBox.SelectionChanged += new global::System.Windows.Controls.SelectionChangedEventHandler(this.changeCellSize);
            
            return;
            // The element is cast to the nested type MainWindow2.ImageBrowserControl, so the
            // markup must create that exact type, or a type derived from it, at this point.
            case 53:
            
            this.imageBrowser = ((global::App.Imaging.MainWindow2.ImageBrowserControl)(target));
            
            return;
            case 54:
            
            this.ZoomInButton = ((global::System.Windows.Controls.Button)(target));
            
            this.ZoomInButton.Click += new global::System.Windows.RoutedEventHandler(this.changeBackgroundImage);
            
            return;
            case 55:
            
            this.ZoomOutButton = ((global::System.Windows.Controls.Button)(target));
            
            this.ZoomOutButton.Click += new global::System.Windows.RoutedEventHandler(this.cropMainPhoto);
            
            return;
            // A Slider's ValueChanged passes both the old and the new double, and it fires on
            // every change of Value. A drag can therefore call changeCellSpacing many times in a
            // row.
            case 56:
            
            this.CellSpacingSlider = ((global::System.Windows.Controls.Slider)(target));
            
            this.CellSpacingSlider.ValueChanged += new global::System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeCellSpacing);
            
            return;
            case 57:
            
            this.OptionsPanel = ((global::System.Windows.Controls.StackPanel)(target));
            
            return;
            case 58:
            
            this.BackgroundComboBox = ((global::System.Windows.Controls.ComboBox)(target));
            
            this.BackgroundComboBox.SelectionChanged += new global::System.Windows.Controls.SelectionChangedEventHandler(this.changeBackgroundIs);
            
            return;
            // ToggleButton's Click runs changeBackgroundColor. BackgroundSwatch, stored in case
            // 60, is a Rectangle kept as a field and gets no handler here.
            case 59:
            
            this.ToggleButton = ((global::System.Windows.Controls.Button)(target));
            
            this.ToggleButton.Click += new global::System.Windows.RoutedEventHandler(this.changeBackgroundColor);
            
            return;
            case 60:
            
            this.BackgroundSwatch = ((global::System.Windows.Shapes.Rectangle)(target));
            
            return;
            case 61:
            
            this.ZoomSlider = ((global::System.Windows.Controls.Slider)(target));
            
            this.ZoomSlider.ValueChanged += new global::System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeCellColorization);
            
            return;
            case 62:
            
            this.SizeSlider = ((global::System.Windows.Controls.Slider)(target));
            
            this.SizeSlider.ValueChanged += new global::System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeMainPhotoOverlay);
            
            return;
            // Checked and Unchecked both go to changeUseAllPictures, so the handler runs on each
            // toggle and must read the box's current state to tell which way it went. The same
            // pattern holds for ItalicCheckBox in case 64 with changeAllowCellMirroring.
            case 63:
            
            this.BoldCheckBox = ((global::System.Windows.Controls.CheckBox)(target));
            
            this.BoldCheckBox.Checked += new global::System.Windows.RoutedEventHandler(this.changeUseAllPictures);
            
            this.BoldCheckBox.Unchecked += new global::System.Windows.RoutedEventHandler(this.changeUseAllPictures);
            
            return;
            case 64:
            
            this.ItalicCheckBox = ((global::System.Windows.Controls.CheckBox)(target));
            
            this.ItalicCheckBox.Checked += new global::System.Windows.RoutedEventHandler(this.changeAllowCellMirroring);
            
            this.ItalicCheckBox.Unchecked += new global::System.Windows.RoutedEventHandler(this.changeAllowCellMirroring);
            
            return;
            case 65:
            
            this.ButtonPanel = ((global::System.Windows.Controls.StackPanel)(target));
            
            return;
            case 66:
            
            this.StatusLabel = ((global::System.Windows.Controls.Label)(target));
            
            return;
            // DetailsButton and RetryButton are wired to increaseDuplicateSpacing and
            // decreaseDuplicateSpacing, which form one more increase and decrease pair of
            // handlers.
            case 67:
            
            this.DetailsButton = ((global::System.Windows.Controls.Button)(target));
            
            this.DetailsButton.Click += new global::System.Windows.RoutedEventHandler(this.increaseDuplicateSpacing);
            
            return;
            case 68:
            
            this.RetryButton = ((global::System.Windows.Controls.Button)(target));
            
            this.RetryButton.Click += new global::System.Windows.RoutedEventHandler(this.decreaseDuplicateSpacing);
            
            return;
            case 69:
            
            this.TopBorder = ((global::System.Windows.Controls.Border)(target));
            
            return;
            // Cases 70 to 73 are toolbar buttons wired by Click without fields. Case 72 and case
            // 78 both attach generateMosaicLayout, so two buttons start the same layout code.
            case 70:
            
            ((global::System.Windows.Controls.Button)(target)).Click += new global::System.Windows.RoutedEventHandler(this.addImagesButtonClickedFromToolbar);
            
            return;
            case 71:
            
            ((global::System.Windows.Controls.Button)(target)).Click += new global::System.Windows.RoutedEventHandler(this.changeBackgroundImageCalledFromToolbar);
            
            return;
            case 72:
            
            ((global::System.Windows.Controls.Button)(target)).Click += new global::System.Windows.RoutedEventHandler(this.generateMosaicLayout);
            
            return;
            case 73:
            
            ((global::System.Windows.Controls.Button)(target)).Click += new global::System.Windows.RoutedEventHandler(this.ExportAsCmdExecuted);
            
            return;
            case 74:
            
            this.purchaseButton = ((global::System.Windows.Controls.Button)(target));
            
            this.purchaseButton.Click += new global::System.Windows.RoutedEventHandler(this.PurchaseTurboCollage_Click);
            
            return;
            case 75:
            
            this.BottomBorder = ((global::System.Windows.Controls.Border)(target));
            
            return;
            // HexagonCanvas is cast to App.Imaging.DrawingCanvas. Like every other stored field,
            // it is assigned once per Connect call for its id.
            case 76:
            
            this.HexagonCanvas = ((global::App.Imaging.DrawingCanvas)(target));
            
            return;
            case 77:
            
            this.PrimaryBorder = ((global::System.Windows.Controls.Border)(target));
            
            return;
            case 78:
            
            ((global::System.Windows.Controls.Button)(target)).Click += new global::System.Windows.RoutedEventHandler(this.generateMosaicLayout);
            
            return;
            // CloseButton runs cropSelectedImage, which is separate from cropMainPhoto on
            // ZoomOutButton in case 55.
            case 79:
            
            this.SecondaryBorder = ((global::System.Windows.Controls.Border)(target));
            
            return;
            case 80:
            
            this.CloseButton = ((global::System.Windows.Controls.Button)(target));
            
            this.CloseButton.Click += new global::System.Windows.RoutedEventHandler(this.cropSelectedImage);
            
            return;
            // ZoomGrid is stored here, and ZoomResetButton in case 82 runs closeZoomView.
            // ZoomLevelSlider in case 84 changes the zoom through zoomerZoomView.
            case 81:
            
            this.ZoomGrid = ((global::System.Windows.Controls.Grid)(target));
            
            return;
            case 82:
            
            this.ZoomResetButton = ((global::System.Windows.Controls.Button)(target));
            
            this.ZoomResetButton.Click += new global::System.Windows.RoutedEventHandler(this.closeZoomView);
            
            return;
            // The field dragSource holds the nested MainWindow2.StatusPanel type and is only
            // stored here, with no handler.
            case 83:
            
            this.dragSource = ((global::App.Imaging.MainWindow2.StatusPanel)(target));
            
            return;
            case 84:
            
            this.ZoomLevelSlider = ((global::System.Windows.Controls.Slider)(target));
            
            this.ZoomLevelSlider.ValueChanged += new global::System.Windows.RoutedPropertyChangedEventHandler<double>(this.zoomerZoomView);
            
            return;
            case 85:
            
            this.MainStatusBar = ((global::System.Windows.Controls.Primitives.StatusBar)(target));
            
            return;
            case 86:
            
            this.progressBar = ((global::System.Windows.Controls.ProgressBar)(target));
            
            return;
            // progressLabel is the last element the switch handles. OnWorkerCompleted dereferences
            // it, so that method needs this case to have run first, or it throws
            // NullReferenceException.
            case 87:
            
            this.progressLabel = ((global::System.Windows.Controls.Label)(target));
            
            return;
            // Reached by any id whose difference from the value at offset 4508 is outside 0 to 87.
            // This case ignores target and stores whether the value at offset 4512 is nonzero:
            // zero sets isInitialized to false, and any other value, negative ones included, sets
            // it to true.
            default:
            
            this.isInitialized = global::App.Imaging.PackedDataReader.ReadInt32(4512) != 0;
            
            return;
            }
        }
        
        /// <summary>
        /// Completion handler for a BackgroundWorker. Its args are not read, so the same steps run
        /// whether the worker finished normally, was cancelled or raised an error.
        /// </summary>
        private void OnWorkerCompleted(object s, global::System.ComponentModel.RunWorkerCompletedEventArgs args) {

            // When allowClose is set, the method returns before touching progressLabel and leaves
            // the label as it is.
            if (this.allowClose)
            {
                return;
            }

            // The integer read at offset 4516 is cast straight to the Visibility enum, where the
            // defined values are Visible 0, Hidden 1 and Collapsed 2. The cast does no range
            // check, so any other integer passes through unchecked to the Visibility setter.
            this.progressLabel.Visibility = ((global::System.Windows.Visibility)(global::App.Imaging.PackedDataReader.ReadInt32(4516)));
            return;
        }
    }
}
