/*
 * Holds the outlet list for binding: GetOutlets awaits the repository's outlets and replaces
 * Outlets with a new collection built from them, so Outlets stays null until the first call
 * completes.
 */
namespace BraneTro.ViewModels.Components
{
    #region using

    using MvvmHelpers;

    using BraneTro.Models.Response;
    using BraneTro.Repositories;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;

    #endregion using

    public class OutletListViewModel : BaseViewModel
    {
        #region Constructors

        public OutletListViewModel(): base()
        { }

        #endregion Constructors

        #region Public Properties

        public ObservableCollection<OutletResponse> Outlets;

        #endregion Public Properties

        #region Public Methods

        public async Task GetOutlets()
        {
            var outletsList = await OutletRepository.GetOutlets();
            // Replacing the field raises no PropertyChanged, so anything holding the previous
            // collection keeps it.
            Outlets = new ObservableCollection<OutletResponse>(outletsList);
        }

        #endregion Public Methods
    }
}
