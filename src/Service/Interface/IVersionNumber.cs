/*
 * Returns the version number as a string through a single method.
 */
namespace BraneTro.Service.Interface
{
	public interface IVersionNumber
	{
		string GetVersionNumber();
	}
}
