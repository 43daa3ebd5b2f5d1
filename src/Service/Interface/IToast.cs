/*
 * Shows a message in one of four styles: success, error, info or warning.
 */
namespace BraneTro.Service.Interface
{
	public interface IToast
	{
		void Success(string message);
		void Error(string message);
		void Info(string message);
		void Warning(string message);
	}
}
