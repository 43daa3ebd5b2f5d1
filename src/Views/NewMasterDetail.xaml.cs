/*
 * Hosts a master-detail page whose layout comes from its XAML; MasterPageItem pairs a title and
 * icon source with a Type, settable only within the assembly.
 */
using System;

using Xamarin.Forms;

namespace BraneTro.Views
{
    public partial class NewMasterDetail : MasterDetailPage
    {
        public NewMasterDetail()
        {
            InitializeComponent();
        }
    }

    class MasterPageItem
    {
        public string Title { get; internal set; }
        public string IconSource { get; internal set; }
        public Type TargetType { get; internal set; }
    }
}
