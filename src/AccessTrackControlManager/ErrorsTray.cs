/*
 * Holds constant Portuguese error messages for failing to control or release a terminal.
 */
namespace AccessTrackControlManager
{
    class ErrorsTray
	{
		// Errors
		public const string Error_GetControl = "Não é possível controlar o terminal!";
		public const string Error_FreeDevice = "Erro ao libertar terminal";
    }
}
