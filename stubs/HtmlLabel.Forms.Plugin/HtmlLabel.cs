// Stand-in for the HtmlLabel.Forms.Plugin package (not served here): a Label whose Text is HTML.
using Xamarin.Forms;

namespace LabelHtml.Forms.Plugin.Abstractions
{
	public class HtmlLabel : Label
	{
	}
}
