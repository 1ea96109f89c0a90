/*
 * Tests MessageBoxServiceCustom.InitMessageBoxData. The first theory encodes each button as
 * "Caption:Result:Mode", so a whole button list is compared in one assertion, and Buttons.None
 * expects no buttons. The second test checks that a custom button list is used as given, that the
 * inner message turns newlines into breaks, and that the main message becomes markup which
 * HtmlToFlowDocumentConverter.Tokenize splits into tag and text tokens.
 */
using System.Collections.Generic;
using System.Linq;
using SecurityAssessmentTool.Common.Converters;
using SecurityAssessmentTool.Common.Services;
using SecurityAssessmentTool.Controls.MessageBoxCommon;
using Xunit;

namespace SecurityAssessmentTool.Tests
{
    public class MessageBoxTests
    {
        // Each button as "Caption:Result:Mode", in the order the box adds them (the first one ends up rightmost).
        [Theory]
        [InlineData(Buttons.Yes_No, "Yes:Yes:Confirmation", "No:No:Default")]
        [InlineData(Buttons.OK, "OK:OK:Confirmation")]
        [InlineData(Buttons.Cancel, "Cancel:Cancel:Default")]
        [InlineData(Buttons.OK_Cancel, "OK:OK:Confirmation", "Cancel:Cancel:Default")]
        [InlineData(Buttons.ExitTool, "Exit:ExitTool:Confirmation")]
        [InlineData(Buttons.OK_TryAgain, "OK:OK:Confirmation", "TRY AGAIN:TryAgain:Default")]
        [InlineData(Buttons.Exit_Continue, "CONTINUE:Continue:Default", "EXIT:ExitTool:Confirmation")]
        [InlineData(Buttons.Continue, "CONTINUE:Continue:Confirmation")]
        [InlineData(Buttons.View, "VIEW:View:Confirmation")]
        [InlineData(Buttons.None)]
        public void EachButtonSetGivesItsButtonsWithTheirResultsAndStyles(Buttons buttons, params string[] expected)
        {
            // With a null custom list, the buttons come from the Buttons value alone.
            MessageBoxData data = new MessageBoxServiceCustom().InitMessageBoxData("message", "CAPTION", buttons, null, MessageBoxType.Information);

            // For Buttons.None the params array is empty, so ButtonsList must be empty too.
            Assert.Equal(expected, data.ButtonsList.Select(b => $"{b.Caption}:{b.Result}:{b.Mode}"));
        }

        [Fact]
        public void MessageTextsBecomeHtmlThatTheBoxTokenizes()
        {
            var service = new MessageBoxServiceCustom();
            var custom = new List<CustomMessageBoxButton> { new CustomMessageBoxButton { Caption = "Go", Result = CustomMessageResult.OptIn } };

            // The sixth argument is the inner message, given here with a bare line feed.
            MessageBoxData data = service.InitMessageBoxData("A\r\n\t<b>B</b> <a href=\"https://x.example/\">x</a>", "ABOUT", Buttons.OK, custom, MessageBoxType.OptIn, "C\nD");

            Assert.Equal((MessageBoxType.OptIn, Buttons.OK, "ABOUT", custom), (data.Type, data.ButtonsType, data.Caption, data.ButtonsList));
            // A line feed becomes "<br/>".
            Assert.Equal("C<br/>D", data.InnerMessage);
            // Each token is a (tag, value) pair, with a null tag for plain text. CRLF becomes a br
            // tag, the tab becomes eight non-breaking spaces, a link tag carries its href as the
            // value, and closing tags have an empty value.
            Assert.Equal(new (string, string)[] { (null, "A "), ("br", ""), (null, new string('\u00A0', 8)), ("b", ""), (null, "B"), ("/b", ""), (null, " "), ("a", "https://x.example/"), (null, "x"), ("/a", "") },
                HtmlToFlowDocumentConverter.Tokenize(data.Message));
            // Leaving out the inner message gives an empty string, not null.
            Assert.Equal(string.Empty, service.InitMessageBoxData("message", "CAPTION", Buttons.OK, null, MessageBoxType.Error).InnerMessage);
        }
    }
}
