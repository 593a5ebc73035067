/*
 * Process-wide static strings, each empty until assigned; App startup fills three of them from
 * command-line arguments.
 */
namespace Setup.Common
{
    public class SystemVariable
    {
        public static String StartUpPath { get; set; } = String.Empty;
        public static String Program { get; set; } = String.Empty;
        public static String Profile { get; set; } = String.Empty;
        public static String BaseURL { get; set; } = String.Empty;
    }
}
