using System.Text;

namespace CloudDrive.Installer.Win.Util
{
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Ends the line with a lone "\n" on every platform, where AppendLine would use the
        /// platform's line ending.
        /// </summary>
        public static StringBuilder AppendUnixLine(this StringBuilder builder)
        {
            return builder.Append('\n');
        }

        public static StringBuilder AppendUnixLine(this StringBuilder builder, string value)
        {
            return builder.Append(value).Append('\n');
        }
    }
}
