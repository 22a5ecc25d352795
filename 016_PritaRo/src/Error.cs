/*
 * Static helpers that show an error message box; every overload ends in the three-argument Show,
 * which defaults the caption and cuts long messages to 50 lines. The exception overloads take the
 * text from the exception and fall back to its Source for the caption. Calls to DebugShow are
 * removed entirely from builds without DEBUG defined.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace PritaRo
{
	/// <summary>
	/// A class to handle showing errors
	/// </summary>
	public class Error
	{
		private const int maxLines = 50; //no more than this number of lines to the error message

		private Error() {} //hide constructor because no need for it

		/// <summary>
		/// Shows the error in debug builds only
		/// </summary>
		[Conditional("DEBUG")]
		public static void DebugShow(Exception ex, string caption)
		{
			Show(ex, caption);
		}
		
		/// <summary>
		/// Shows a <c>MessageBox</c> with specified message and caption
		/// </summary>
		/// <param name="message">Message to show</param>
		/// <param name="caption">Message caption</param>
		/// <param name="buttons">Buttons to display</param>
		public static DialogResult Show(string message, string caption, MessageBoxButtons buttons)
		{
			// A null or empty caption becomes "Error".
			caption = (caption != null && caption != String.Empty) ? caption : "Error";

			//limit the number of lines in the message
			string[] lines = message.Split(Environment.NewLine.ToCharArray(), maxLines, StringSplitOptions.RemoveEmptyEntries); //count 50 linebreak chars
			if (lines.Length == maxLines) //means that message goes beyond allowed limit
			{
				// Replacing the remainder with "..." keeps the first 49 lines, and a message of
				// exactly 50 lines also ends in "..."; shorter messages are shown unchanged,
				// including their blank lines.
				lines[49] = "...";
				message = string.Join(Environment.NewLine, lines); //make new message
			}

			return MessageBox.Show(message, caption, buttons, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Shows a <c>MessageBox</c> with specified message and caption
		/// </summary>
		/// <param name="message">Message to show</param>
		/// <param name="caption">Message caption</param>
		public static DialogResult Show(string message, string caption)
		{
			return Error.Show(message, caption, MessageBoxButtons.OK);
		}

		/// <summary>
		/// Shows a <c>MessageBox</c> with specified message
		/// </summary>
		/// <param name="message">Message to show</param>
		public static DialogResult Show(string message)
		{
			return Error.Show(message, null);
		}

		/// <summary>
		/// Shows a <c>MessageBox</c> for the exception specified. Exception message must not be empty,
		/// otherwise it makes no difference which kind of <c>Show</c> method is used
		/// </summary>
		/// <param name="ex">Exception thrown by the application</param>
		public static DialogResult Show(Exception ex)
		{
			// If Source is null or empty, the next overload falls back to Source again and then
			// the message-only path turns the caption into "Error".
			return Error.Show(ex, ex.Source);
		}

		/// <summary>
		/// Shows a <c>MessageBox</c> for the exception specified. Exception message must not be empty,
		/// otherwise it makes no difference which kind of <c>Show</c> method is used
		/// </summary>
		/// <param name="ex">Exception thrown by the application</param>
		/// <param name="caption">Message caption</param>
		public static DialogResult Show(Exception ex, string caption)
		{
			caption = (caption != null && caption != String.Empty) ? caption : ex.Source;

			return Error.Show(ex.Message, caption);
		}

	}
}
