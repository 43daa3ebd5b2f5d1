/*
 * Lists the view size steps from Default through Large, numbered in declared order.
 */
namespace BraneTro.Views.Components
{
    public enum ViewSizes
    {
        Default,
        Small,
        MediumPrevSmall,
        MediumPrevLarge,
        Large
    }
}
