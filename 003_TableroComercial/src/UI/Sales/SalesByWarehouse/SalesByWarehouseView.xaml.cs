/*
 * Builds the data grid's columns at run time from the sales rows of the view model in the
 * DataContext, and moves focus forward when Enter is pressed in the filter controls. Attaching a
 * view model subscribes to its PropertyChanged and at once raises the collection and totals
 * notifications. Each notification for the sales collection rebuilds the grid on the UI
 * dispatcher: it removes every column not in the fixed property list, then adds one column per
 * dictionary key of the first row and a closing Total column. Number formatting follows the view
 * model's representation ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Tablero_Comercial.Core.CustomControls;
using Tablero_Comercial.Entities.Domain;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.UI.Sales.SalesByWarehouse
{
    public partial class SalesByWarehouseView : UserControl
    {
        private SalesByWarehouseViewModel _viewModel;

        public SalesByWarehouseView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Unhooks the previous view model before hooking the new one, so a replaced DataContext no
        /// longer triggers rebuilds of this grid.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            _viewModel = DataContext as SalesByWarehouseViewModel;

            if (_viewModel != null)
            {
                _viewModel.PropertyChanged += ViewModel_PropertyChanged;
                
                // Force update when context changes
                if (DataContext is SalesByWarehouseViewModel vm)
                {
                    // The handler is attached first, so this notification reaches
                    // ViewModel_PropertyChanged and builds the columns for data that was loaded
                    // before the view was attached.
                    vm.OnPropertyChanged("CollectionOf_ProductWithSales");
                    vm.OnPropertyChanged("DictionaryOf_Totals");
                }
            }
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CollectionOf_ProductWithSales")
            {
                UpdateDataGridColumns();
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the rebuild synchronously on the UI thread, so the grid's columns
        /// are only changed there even when the notification comes from another thread.
        /// </summary>
        private void UpdateDataGridColumns()
        {
            // Run on UI Thread
            System.Windows.Application.Current.Dispatcher.Invoke(() => 
            {
                if (DataContext is SalesByWarehouseViewModel vm)
                {
                    string format = string.Empty;
                    // ID 1 gives "Price", 2 gives "Units" and any other value leaves the converter
                    // parameter empty.
                    switch (vm.ID_Representation_InCurrentInstanceOfReport)
                    {
                        case 1: format = "Price"; break;
                        case 2: format = "Units"; break;
                    }

                    var fixedPropNames = Tablero_Comercial.Entities.Domain.ProductWarehouse.GetFixedPropsNames();

                    // Remove dynamic columns
                    bool repeat = false;
                    // Removing a column during foreach makes the enumerator throw, so each pass
                    // removes at most one dynamic column before the catch starts a new pass. The
                    // loop ends after the first pass that finds nothing to remove, which leaves
                    // only the columns whose SortMemberPath is in the fixed list.
                    do
                    {
                        try
                        {
                            foreach (var column in Dgv.Columns)
                            {
                                if (!fixedPropNames.Contains(column.SortMemberPath))
                                {
                                    Dgv.Columns.Remove(column);
                                }
                            }
                            repeat = false;
                        }
                        catch (InvalidOperationException)
                        {
                            repeat = true;
                        }
                    } while (repeat);

                    string nameDictionary = Tablero_Comercial.Entities.Domain.ProductWarehouse.GetNameDictionary();
                    
                    if (vm.CollectionOf_ProductWithSales != null && vm.CollectionOf_ProductWithSales.Any())
                    {
                        // The set of columns comes from the first row's dictionary keys only.
                        foreach (var key in vm.CollectionOf_ProductWithSales.First().DictionaryOf_SalesWareHouse.Keys)
                        {
                            // Check if column already exists
                            if (!Dgv.Columns.Any(c => c.SortMemberPath.Equals(nameDictionary + "[" + key + "]")))
                            {
                                // Keys listed as amounts get the decimal converter, and keys
                                // listed as percentages get a "P" format. A key in neither list
                                // gets no column.
                                if (vm.ListOf_Keys_Amount?.Contains(key) == true)
                                {
                                    // MinWidth example: a 12-character key gives 84, which is over
                                    // 75, so the width is 96. A 10-character key gives 70, so the
                                    // width stays at 75.
                                    Dgv.Columns.Add(new DataGridTextColumn()
                                    {
                                        Header = new TextBlock() { Text = key, TextWrapping = TextWrapping.WrapWithOverflow },
                                        Width = DataGridLength.Auto,
                                        MinWidth = key.Length * 7 > 75 ? key.Length * 8 : 75,
                                        Binding = new Binding(nameDictionary + "[" + key + "]")
                                        {
                                            Converter = (System.Windows.Data.IValueConverter)FindResource("DecimalFormatConverter"),
                                            ConverterParameter = format
                                        },
                                        ElementStyle = (Style)FindResource("TextR")
                                    });
                                }
                                else if (vm.ListOf_Keys_Percentage?.Contains(key) == true)
                                {
                                    // "P" multiplies the bound value by 100 and adds a percent
                                    // sign in the binding culture, so 0.25 appears as 25 percent.
                                    Dgv.Columns.Add(new DataGridTextColumn()
                                    {
                                        Header = new TextBlock() { Text = key, TextWrapping = TextWrapping.WrapWithOverflow },
                                        Width = DataGridLength.Auto,
                                        MinWidth = key.Length * 7 > 75 ? key.Length * 8 : 75,
                                        Binding = new Binding(nameDictionary + "[" + key + "]")
                                        {
                                            StringFormat = "P"
                                        },
                                        ElementStyle = (Style)FindResource("TextR")
                                    });
                                }
                            }
                        }

                        // This column binds to the row's Total property rather than a dictionary
                        // entry. It is added only when the collection has rows, and "Total" gives
                        // 35, so its MinWidth is 75.
                        var header = "Total";
                        Dgv.Columns.Add(new DataGridTextColumn()
                        {
                            Header = new TextBlock() { Text = header, TextWrapping = TextWrapping.WrapWithOverflow },
                            Width = DataGridLength.Auto,
                            MinWidth = header.Length * 7 > 75 ? header.Length * 8 : 75,
                            Binding = new Binding(header)
                            {
                                Converter = (System.Windows.Data.IValueConverter)FindResource("DecimalFormatConverter"),
                                ConverterParameter = format
                            },
                            ElementStyle = (Style)FindResource("TextR")
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Enter moves focus to the next element only when the key event came from the ComboBox
        /// itself. When it came from some other element, the cast yields null and nothing happens.
        /// </summary>
        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                (e.OriginalSource as System.Windows.Controls.ComboBox)?.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// The original source is the picker's inner text box. Marking the event handled keeps the
        /// DatePicker from processing Enter as well after focus has moved.
        /// </summary>
        private void DatePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                (e.OriginalSource as System.Windows.Controls.Primitives.DatePickerTextBox)?.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Unlike the date picker handler, this one leaves the event unhandled, so Enter still
        /// reaches the CheckBox.
        /// </summary>
        private void CheckBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                (e.OriginalSource as System.Windows.Controls.CheckBox)?.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
            }
        }

        private void TxtBoxAprox_GotFocus(object sender, RoutedEventArgs e)
        {
            var ut_UI = new UtilitiesActionsForEvents();
            // The direct cast throws if this handler is attached to anything other than a TextBox.
            ut_UI.SelectAllWithoutAddFocus((System.Windows.Controls.TextBox)sender);
        }
    }
}
