namespace BraneTro.Views.Components
{
    /* --------------------------------------- Stock and Order Transactions Shopping Cart Component -------------------------------------- */

    #region Using Statements
    using System.ComponentModel;

    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    using XLabs.Forms.Controls;

    using BraneTro.Interfaces;
    using BraneTro.Classes;
    using BraneTro.ViewModels;
    using BraneTro.Forms;

    using EditCellPage = Views.EditCellPage;
    using Select_ItemPage = Views.Select_ItemPage;
    using Add_1_7Page = Views.Add_1_7Page_Tablet;
    using Helpers;
    #endregion

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockOrderShoppingCart : LORRIRIAShoppingCart, INotifyPropertyChanged
    {
        #region Private Fields

        #endregion

        #region Public Properties
        #endregion

        #region Constructors

        public StockOrderShoppingCart()
        {
            InitializeComponent();
            // The cart binds to the shared list of the current stock transaction, so rows added or
            // removed elsewhere in that transaction show here, and App.CurrentStockTransaction
            // must already be set before this view is built.
            CartList = App.CurrentStockTransaction.ShoppingList;

            ((IDataTemplate)StockOrderTemplate).LoadTemplate = () =>
            {
                var viewCell = new ViewCell();
                var contextActions = new MenuItem() { Text = "Delete", IsDestructive = true };
                // Binding "." hands the whole row item to the delete handler, so OnDeleteItem
                // receives the item itself rather than its index.
                contextActions.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                contextActions.Clicked += OnDeleteItem;
                viewCell.ContextActions.Add(contextActions);

                // The fixed row height of 45 is the base for every height and y constraint below,
                // so changing it scales all the vertical positions together.
                var grid = new RelativeLayout { HeightRequest = 45 };
                grid.SetBinding(RelativeLayout.BackgroundColorProperty, new Binding("RowColor"));

                // Stock Description
                var DescLBL = new Label();
                DescLBL.SetBinding(Label.TextProperty, new Binding("StockDesc"));
                DescLBL.TextColor = Color.Black;
                // TableFont, Universal21 and AddNotesFont must exist in the application resources
                // as doubles, or the cast throws when the first row is created.
                DescLBL.FontSize = (double)Application.Current.Resources["TableFont"];
                DescLBL.VerticalTextAlignment = TextAlignment.Center;
                // The plain description shows only when IsSupplierOrder is true, while the
                // category layout below uses IsByCategory; if both flags are true the labels
                // overlap in the same left column.
                DescLBL.SetBinding(Label.IsVisibleProperty, new Binding("IsSupplierOrder"));
                DescLBL.Margin = new Thickness(10, 0, 0, 0);

                grid.Children.Add(DescLBL,
                    heightConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height * 1;
                    }),
                    widthConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.3;
                    }));

                // Stock Description by Category
                var OrderCostLBL = new Label();
                // This label shows the description too, despite its name, in the top half of the
                // row when grouped by category, with the supplier name in the bottom half.
                OrderCostLBL.SetBinding(Label.TextProperty, new Binding("StockDesc"));
                OrderCostLBL.TextColor = Color.Black;
                OrderCostLBL.FontSize = (double)Application.Current.Resources["TableFont"];
                OrderCostLBL.VerticalTextAlignment = TextAlignment.Center;
                OrderCostLBL.SetBinding(Label.IsVisibleProperty, new Binding("IsByCategory"));
                OrderCostLBL.Margin = new Thickness(10, 0, 0, 0);

                grid.Children.Add(OrderCostLBL,
                    heightConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height * 0.5;
                    }),
                    widthConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.3;
                    }));
                
                // Supplier Name
                var SupplierNameLBL = new Label();
                SupplierNameLBL.SetBinding(Label.TextProperty, new Binding("SupplierName"));
                SupplierNameLBL.TextColor = Color.Green;
                SupplierNameLBL.FontSize = (double)Application.Current.Resources["TableFont"];
                SupplierNameLBL.VerticalTextAlignment = TextAlignment.Center;
                SupplierNameLBL.SetBinding(Label.IsVisibleProperty, new Binding("IsByCategory"));
                SupplierNameLBL.Margin = new Thickness(10, 0, 0, 0);

                grid.Children.Add(SupplierNameLBL,
                    yConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        // The y offset of half the row height puts the supplier name directly
                        // under the description above, which takes the top half.
                        return parent.Height * 0.5;
                    }),
                    widthConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.3;
                    }),
                    heightConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height * 0.5;
                    }));

                // Quantity Container -> -Quantity+
                AbsoluteLayout quantitygrid = new AbsoluteLayout();
                // Columns are placed by fractions of the row width: description 0 to 0.3, quantity
                // 0.29 to 0.38, line cost 0.39 to 0.47, unit 0.5 to 0.65, par level 0.66 to 0.74,
                // subtotal 0.75 to 0.84, notes 0.85 to 1.0. The description and quantity overlap
                // by 0.01, so on a 1000-unit row they share 10 units.
                grid.Children.Add(quantitygrid,
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.29;
                    }),
                    widthConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.09;
                    }),
                    heightConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height;
                    }));

                    // Text
                    Label quantity = new Label { TextColor = Color.Black, FontSize = (double)Application.Current.Resources["TableFont"], VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                quantity.SetBinding(Label.TextProperty, new Binding("StockQty"));
                    // Proportional bounds of (0.5, 0.5, 1, 1) centre the quantity over the whole
                    // container; the buttons are added afterwards and so sit on top of it at each
                    // edge.
                    quantitygrid.Children.Add(quantity, new Rectangle(0.5, 0.5, 1, 1), AbsoluteLayoutFlags.All);

                    // Plus Minus Buttons
                    Button minusquantity = new Button
                    {
                        Text = "-",
                        FontSize = (double)Application.Current.Resources["Universal21"],
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = Color.Transparent,
                        HorizontalOptions = LayoutOptions.Start
                    };
                    minusquantity.Clicked += MinusButtonClicked;
                    // The minus and plus buttons pass the row's Index instead of the item, so
                    // Index on each row has to match that row's position in the cart list or the
                    // wrong line changes.
                    minusquantity.SetBinding(Button.CommandParameterProperty, new Binding("Index"));
                    Button addquantity = new Button
                    {
                        Text = "+",
                        FontSize = (double)Application.Current.Resources["Universal21"],
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = Color.Transparent,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    addquantity.Clicked += PlusButtonClicked;
                    addquantity.SetBinding(Button.CommandParameterProperty, new Binding("Index"));
                    // With proportional flags, an x of 0 pins the minus button to the left edge
                    // and 1 pins plus to the right edge, each a quarter of the container wide.
                    quantitygrid.Children.Add(minusquantity, new Rectangle(0, 0.5, 0.25, 1), AbsoluteLayoutFlags.All);
                    quantitygrid.Children.Add(addquantity, new Rectangle(1, 0.5, 0.25, 1), AbsoluteLayoutFlags.All);

                // Order Line Cost
                var OrderCostLineLbl = new Label
                {
                    TextColor = Color.Black,
                    FontSize = (double)Application.Current.Resources["TableFont"],
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // The {0:C} format renders the cost in the device culture's currency;
                // StockOrderCost must be numeric, since a string value is shown without currency
                // formatting.
                OrderCostLineLbl.SetBinding(Label.TextProperty, new Binding("StockOrderCost", stringFormat: "{0:C}"));

                grid.Children.Add(OrderCostLineLbl,
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.39;
                    }),
                    widthConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.08;
                    }),
                    heightConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height;
                    }));

                // Supplier Order Unit Measurement
                var su = new Label
                {
                    TextColor = Color.Black,
                    FontSize = (double)Application.Current.Resources["TableFont"],
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                su.SetBinding(Label.TextProperty, new Binding("SupplierUnitMeasurement"));

                grid.Children.Add(su,
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.5;
                    }),
                    widthConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.15;
                    }),
                    heightConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height;
                    }));

                // Stock Par Level
                var sl = new Label
                {
                    TextColor = Color.Black,
                    FontSize = (double)Application.Current.Resources["TableFont"],
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                sl.SetBinding(Label.TextProperty, new Binding("StockParLevel"));

                grid.Children.Add(sl,
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.66;
                    }),
                    widthConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.08;
                    }),
                    heightConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height;
                    }));

                var ss = new Label
                {
                    TextColor = Color.FromRgb(236, 28, 36),
                    FontSize = (double)Application.Current.Resources["TableFont"],
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // The subtotal uses the same currency format, in red, to set it apart from the
                // line cost.
                ss.SetBinding(Label.TextProperty, new Binding("StockOrderSubtotal", stringFormat: "{0:C}"));

                grid.Children.Add(ss,
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.75;
                    }),
                    widthConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.09;
                    }),
                    heightConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height;
                    }));

                var Notes = new ExtendedEntry
                {
                    Placeholder = "+ Notes",
                    Margin = new Thickness(0,0,5,0),
                    FontSize = (double)Application.Current.Resources["AddNotesFont"],
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    PlaceholderTextColor = Color.Gray
                };
                // The default two-way binding of Entry text writes typed notes straight back to
                // the row item.
                Notes.SetBinding(Entry.TextProperty, new Binding("Notes"));

                grid.Children.Add(Notes,
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.85;
                    }),
                    Constraint.RelativeToParent((parent) =>
                    {
                        // The notes field starts at 10% of the row height and is 80% tall, leaving
                        // an even 10% gap above and below; on a 45-unit row that is 4.5 units each
                        // side.
                        return parent.Height * 0.1;
                    }),
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.15;
                    }), Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height * 0.8;
                    }));


                viewCell.View = grid;
                return viewCell;
            };
        }
        #endregion

        #region Methods

        #region Event Handlers
        #region Cart Interaction Control Event Handlers
        #endregion
        #endregion
        #endregion
    }

    #region Conversion Classes
    #endregion
}
