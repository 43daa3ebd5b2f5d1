/*
 * Names each navigable page. Default is 0, and the rest count upward in declared order.
 */
namespace BraneTro.Models.UI
{
	public enum LORRIRIAPage
	{
		Default = 0,
		Login,
		StockOrder,
		StockTake,
		StockReceive,
		Wastage,
		RecipeBook,
		OutletHierarchy,
		About,
		Dashboard,
		Invoice,
        Whiteboard,
        Settings,
		Logout
	}
}
