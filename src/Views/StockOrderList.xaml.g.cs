namespace BraneTro.Views {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlFilePathAttribute("/Users/vsts/agent/2.134.2/work/1/s/BraneTro/BraneTro/Views/StockOrderList.xaml")]
    public partial class StockOrderList : Xamarin.Forms.ContentPage {
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.Label StockDesc;

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private BraneTro.Forms.LORRIRIANewPopup PopupController;

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(StockOrderList));
            StockDesc = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "StockDesc");
            PopupController = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::BraneTro.Forms.LORRIRIANewPopup>(this, "PopupController");
        }
    }
}
