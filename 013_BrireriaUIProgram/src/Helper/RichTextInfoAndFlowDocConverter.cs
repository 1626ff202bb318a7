/*
 * Converts rich text between the app's RichTextInfo model and a WPF FlowDocument. In the model,
 * paragraphs hold lines, lines hold segments, and each segment points by key into one shared
 * TextAttribute list. ConvertToFlowDocument turns each model line into a WPF Paragraph and each
 * segment into a Run styled from its attribute. ConvertToRichTextInfo parses XAML, empties the
 * model's paragraph and attribute lists, and rebuilds both: ConvertParagraphToLine appends
 * attributes and builds segments, and ConvertLineBreaks splits segments on "\n" into separate
 * model paragraphs. Diagnostic logging about placeholder text runs alongside, and its failures are
 * swallowed; further private helpers parse "px" values and rewrite LineHeight attributes in XAML
 * strings.
 */
namespace Brireria.UI.Program.Helper;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Practices.Composite;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Helper;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.RichText;
using CustomFont = Brireria.Core.Program.Models.JsonModel.RichText.CustomFont;
using Paragraph = System.Windows.Documents.Paragraph;
using RichParagraph = Brireria.Core.Program.Models.JsonModel.RichText.Paragraph;

public class RichTextInfoAndFlowDocConverter
{
    /// <summary>
    /// Prefix put on every diagnostic message written by this class, so these entries can be picked
    /// out of the log.
    /// </summary>
    private const string PlaceholderDiagTag = "[TextPlaceholderDiag]";

    /// <summary>
    /// Writes a debug entry and swallows any exception thrown by the logger, so it can be called
    /// from inside conversion loops.
    /// </summary>
    private static void SafeLogPlaceholderDiag(string message)
    {
        try
        {
            NLogHelper.LogDebug(message);
        }
        catch
        {
            // 诊断日志不能影响文本转换主流程。
        }
    }
    /// <summary>
    ///     RichTextInfo->到FlowDocument
    /// </summary>
    /// <param name="richTextInfo"></param>
    /// <param name="defFlowDocument"></param>
    /// <returns></returns>
    public FlowDocument ConvertToFlowDocument(RichTextInfo richTextInfo, FlowDocument defFlowDocument = null)
    {
        // Any exception while building, such as an unparsable color string, makes the method
        // return null instead of a partial document, so callers must check for null.
        try
        {
            // A passed-in document is reused and its existing blocks are discarded; otherwise a
            // new one is created.
            var doc = defFlowDocument ?? new FlowDocument();
            doc.Blocks.Clear();
            foreach (var paragraph in richTextInfo.Content.Paragraphs)
            {
                // Maps the model's upper-case names onto the document, with any other value,
                // including null, falling back to Left; each model paragraph overwrites it, so the
                // value left is that of the last paragraph.
                switch (paragraph.HorizontalAlignment)
                {
                    case "LEFT":
                        doc.TextAlignment = TextAlignment.Left;
                        break;
                    case "CENTER":
                        doc.TextAlignment = TextAlignment.Center;
                        break;
                    case "RIGHT":
                        doc.TextAlignment = TextAlignment.Right;
                        break;
                    default:
                        doc.TextAlignment = TextAlignment.Left;
                        break;
                }

                // ConvertToRichTextInfo later stamps VerTextAlignment onto every rebuilt
                // paragraph, so this is how vertical alignment survives a round trip; as above,
                // the last paragraph's value remains.
                richTextInfo.VerTextAlignment = paragraph.VerticalAlignment;
                foreach (var line in paragraph.Lines)
                {
                    // Each model line becomes its own WPF Paragraph, so a model paragraph with
                    // three lines yields three blocks.
                    var pitem = new Paragraph();
                    // Starts at Left and is overridden by the three exact-match checks below, the
                    // same mapping as the document-level switch.
                    pitem.TextAlignment = TextAlignment.Left;

                    if (paragraph.HorizontalAlignment == "LEFT")
                    {
                        pitem.TextAlignment = TextAlignment.Left;
                    }

                    if (paragraph.HorizontalAlignment == "CENTER")
                    {
                        pitem.TextAlignment = TextAlignment.Center;
                    }

                    if (paragraph.HorizontalAlignment == "RIGHT")
                    {
                        pitem.TextAlignment = TextAlignment.Right;
                    }

                    foreach (var sitem in line.Segs)
                    {
                        var run = new Run();
                        run.Text = sitem.Content;
                        // Linear search by key; a segment whose key has no matching attribute
                        // keeps the Run's default styling.
                        var sa = richTextInfo.Content.TextAttributes.FirstOrDefault(x => x.Key == sitem.AttributeKey);
                        if (sa != null)
                        {
                            TextAttrToDocRun(sa, ref run);
                        }

                        pitem.Inlines.Add(run);
                    }

                    doc.Blocks.Add(pitem);
                }
            }


            return doc;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    ///     文本属性->文档元素
    /// </summary>
    /// <param name="taxtInfo"></param>
    /// <param name="run"></param>
    private void TextAttrToDocRun(TextAttribute taxtInfo, ref Run run)
    {
        // ColorConverter accepts strings such as "#AARRGGBB" or named colors; an unparsable string
        // throws, which the caller turns into a null result.
        if (taxtInfo.TextInfo.BackgroundColor != null)
        {
            run.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(taxtInfo.TextInfo.BackgroundColor));
        }

        if (taxtInfo.TextInfo.TextColor != null)
        {
            run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(taxtInfo.TextInfo.TextColor));
        }
        else
        {
            // A missing text color renders the run in red.
            run.Foreground = new SolidColorBrush(Colors.Red);
        }

        run.FontFamily = new FontFamily(new Uri(CustomFontManager.Instance.GetFontPathV2(taxtInfo.TextInfo.Font.Family[0]) ?? ""), "./#" + taxtInfo.TextInfo.Font.Family[0]);
        run.FontSize = taxtInfo.TextInfo.Font.Size;
        if (taxtInfo.TextInfo.Font.IsUnderline)
        {
            // Only underline is mapped; IsUnderline false adds no decoration.
            run.TextDecorations.Add(new TextDecoration { Location = TextDecorationLocation.Underline });
        }

        // NORMAL leaves weight and style at their inherited values, and BOLD_ITALIC sets both.
        switch (taxtInfo.TextInfo.Font.Style)
        {
            case CustomFontStyle.NORMAL:
                break;
            case CustomFontStyle.BOLD:
                run.FontWeight = FontWeights.Bold;
                break;
            case CustomFontStyle.ITALIC:
                run.FontStyle = FontStyles.Italic;
                break;
            case CustomFontStyle.BOLD_ITALIC:
                run.FontWeight = FontWeights.Bold;
                run.FontStyle = FontStyles.Italic;
                break;
        }
    }

    /// <summary>
    ///     FlowDocument->RichTextInfo
    /// </summary>
    /// <param name="flowDocumentText"></param>
    /// <param name="richTextInfo"></param>
    /// <param name="isSingleLine"></param>
    public void ConvertToRichTextInfo(string flowDocumentText, RichTextInfo richTextInfo, bool isSingleLine = false)
    {
        // Returns with the model untouched when RichText is null or the XAML text is blank;
        // richTextInfo itself must not be null, because RichText is read before the
        // null-conditional in the log line.
        if (richTextInfo.RichText == null || string.IsNullOrWhiteSpace(flowDocumentText))
        {
            SafeLogPlaceholderDiag($"{PlaceholderDiagTag} ConvertToRichTextInfo skipped: RichTextIsNull={richTextInfo?.RichText == null}, FlowDocEmpty={string.IsNullOrWhiteSpace(flowDocumentText)}, isSingleLine={isSingleLine}");
            return;
        }

        // The XAML string is encoded as UTF-8 bytes so XamlReader can read it as a stream.
        using (var xmlStream = new MemoryStream(Encoding.UTF8.GetBytes(flowDocumentText)))
        {
            // 反序列化成文档
            try
            {
                // The restrictive reader limits which types the markup may create; the cast
                // requires the root to be a FlowDocument, and any other root throws into the catch
                // below.
                var doc = (FlowDocument)XamlReader.Load(xmlStream, useRestrictiveXamlReader: true);
                // Captured only for the closing diagnostic log.
                var flowDocBlockCount = doc.Blocks.Count;
                // Both lists are cleared before any block is read, so if a later block throws, the
                // model keeps only what was added before the failure.
                richTextInfo.Content.Paragraphs.Clear();
                richTextInfo.Content.TextAttributes.Clear();
                foreach (var pitem in doc.Blocks)
                {
                    // A List becomes one model paragraph whose lines are its items' paragraphs,
                    // and non-Paragraph blocks inside items are skipped; alignment is overwritten
                    // per item, so the last item's alignment wins.
                    if (pitem is List list)
                    {
                        var paragraph = new RichParagraph
                        {
                            BackgroundColor = doc.Background?.ToString() ?? "#00000000",
                            VerticalAlignment = richTextInfo.VerTextAlignment
                        };
                        foreach (var listItem in list.ListItems)
                        {
                            foreach (var block in listItem.Blocks)
                            {
                                if (block is not Paragraph item)
                                {
                                    continue;
                                }

                                // Upper-casing the enum name ("Center" to "CENTER") produces the
                                // strings ConvertToFlowDocument matches; "JUSTIFY" is not among
                                // them and falls back to Left there.
                                paragraph.HorizontalAlignment = block.TextAlignment.ToString().ToUpper();
                                var line = ConvertParagraphToLine(item, ref richTextInfo);
                                paragraph.Lines.Add(line);
                            }
                        }

                        richTextInfo.Content.Paragraphs.Add(paragraph);
                    }

                    // A block cannot be both a List and a Paragraph, so at most one of the two
                    // branches runs.
                    if (pitem is Paragraph item1)
                    {
                        var line = ConvertParagraphToLine(item1, ref richTextInfo);
                        if (line.Segs.Count > 0)
                        {
                            // ConvertLineBreaks adds its paragraphs straight to
                            // richTextInfo.Content.Paragraphs, so nothing more is added in this
                            // branch.
                            ConvertLineBreaks(doc, line, richTextInfo, pitem);
                        }
                        else
                        {
                            var paragraph = new RichParagraph
                            {
                                BackgroundColor = doc.Background?.ToString() ?? "#00000000",
                                VerticalAlignment = richTextInfo.VerTextAlignment,
                                HorizontalAlignment = pitem.TextAlignment.ToString().ToUpper()
                            };
                            paragraph.Lines.Clear();
                            paragraph.Lines.Add(line);
                            richTextInfo.Content.Paragraphs.Add(paragraph);
                        }
                    }
                    
                }

                // Single-line mode appends the first line's segments of every later paragraph to
                // paragraph 0's first line, then removes paragraphs from the end down to index 1
                // so indices stay valid. For example, paragraphs A, B and C become one paragraph
                // whose line holds A's, B's and C's segments; lines after the first in later
                // paragraphs are dropped.
                if (isSingleLine)
                {
                    if (richTextInfo.Content.Paragraphs.Count > 1)
                    {
                        for (var i = 1; i < richTextInfo.Content.Paragraphs.Count; i++)
                        {
                            richTextInfo.Content.Paragraphs[0].Lines[0].Segs.AddRange(richTextInfo.Content.Paragraphs[i].Lines[0].Segs);
                        }

                        // 保留第一行
                        for (var i = richTextInfo.Content.Paragraphs.Count - 1; i >= 1; i--)
                        {
                            richTextInfo.Content.Paragraphs.RemoveAt(i);
                        }
                    }
                }

                TryLogConvertToRichTextInfoDone(flowDocBlockCount, richTextInfo);
            }
            catch (Exception e)
            {
                // Errors are logged, not rethrown, so the caller gets no signal beyond the partly
                // cleared model.
                NLogHelper.LogError("ConvertToRichTextInfo error ", e);
                SafeLogPlaceholderDiag($"{PlaceholderDiagTag} ConvertToRichTextInfo failed, paragraphs cleared before error");
            }
        }
    }

    /// <summary>
    /// FlowDocument 对象
    /// 处理换行
    /// LineBreak换行
    /// Run \n 换行的文本
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="line"></param>
    private static void ConvertLineBreaks(FlowDocument doc, Line line, RichTextInfo richTextInfo, Block pitem)
    {
        var dictionaryLines = new Dictionary<int, List<Seg>>();
        foreach (var seg in line.Segs)
        {
            var _lineValues = seg.Content.Split('\n');

            for (var i = 0; i < _lineValues.Length; i++)
            {
                if (!dictionaryLines.TryGetValue(i, out var _segs))
                {
                    _segs = new List<Seg>();
                    dictionaryLines[i] = _segs;
                }

                // Trimming '\r' keeps "\r\n" endings from leaving a stray carriage return at the
                // end of a line.
                var _seg = new Seg { Content = _lineValues[i].TrimEnd('\r'), AttributeKey = seg.AttributeKey };

                _segs.Add(_seg);
            }
        }

        // Ordering by index emits lines top to bottom; each becomes its own model paragraph
        // holding one line, with the document background and the source block's alignment.
        foreach (var keyValue in dictionaryLines.OrderBy(x => x.Key))
        {
            var _paragraph = new RichParagraph
            {
                BackgroundColor = doc.Background?.ToString() ?? "#00000000",
                VerticalAlignment = richTextInfo.VerTextAlignment,
                HorizontalAlignment = pitem.TextAlignment.ToString().ToUpper()
            };

            var _line = new Line();
            foreach (var _seg in keyValue.Value)
            {
                _line.Segs.Add(_seg);
            }

            _paragraph.Lines.Clear();
            _paragraph.Lines.Add(_line);
            richTextInfo.Content.Paragraphs.Add(_paragraph);
        }
    }

    /// <summary>
    ///     文档段落->行
    /// </summary>
    /// <param name="pitem"></param>
    /// <param name="rti"></param>
    /// <returns></returns>
    private Line ConvertParagraphToLine(Paragraph pitem, ref RichTextInfo rti)
    {
        var line = new Line();
        foreach (var item in pitem.Inlines)
        {
            // A LineBreak adds no segment of its own: it appends "\n" to the previous segment, or,
            // when it comes first, becomes a "\n" segment keyed to attribute 0 (key 0 when no
            // attributes exist yet). ConvertLineBreaks later splits on these.
            if (item is LineBreak)
            {
                if (line.Segs.Count > 0)
                {
                    var lastSeg = line.Segs[^1];
                    lastSeg.Content = (lastSeg.Content ?? string.Empty) + "\n";
                }
                else
                {
                    line.Segs.Add(new Seg
                    {
                        Content = "\n",
                        AttributeKey = rti.Content.TextAttributes.Count > 0
                            ? rti.Content.TextAttributes[0].Key
                            : 0
                    });
                }

                SafeLogPlaceholderDiag($"{PlaceholderDiagTag} ConvertParagraphToLine LineBreak: inlines={SummarizeParagraphInlines(pitem)}");
                continue;
            }

            // Every Run or Span gets a fresh attribute appended to the shared list with Key equal
            // to its index; when the inline turns out unusable, that attribute is removed again so
            // keys stay 0, 1, 2 and so on with no gaps.
            var nta = new TextAttribute();
            nta.Key = rti.Content.TextAttributes.Count;
            rti.Content.TextAttributes.Add(nta);
            var seg = new Seg { Content = string.Empty };
            if (item is Run child)
            {
                seg.Content = child.Text;
                TodoInline(child, ref nta);
            }
            else if (item is Span span)
            {
                // Only the first Run inside a Span is read; other inlines of the span contribute
                // neither text nor style.
                var childRun = span.Inlines.OfType<Run>().FirstOrDefault();
                if (childRun != null)
                {
                    seg.Content = childRun.Text;
                    TodoInline(childRun, ref nta);
                }
                else
                {
                    SafeLogPlaceholderDiag($"{PlaceholderDiagTag} ConvertParagraphToLine SpanWithoutRun: inlines={SummarizeParagraphInlines(pitem)}");
                    rti.Content.TextAttributes.RemoveAt(rti.Content.TextAttributes.Count - 1);
                    continue;
                }
            }
            else
            {
                SafeLogPlaceholderDiag($"{PlaceholderDiagTag} ConvertParagraphToLine UnhandledInline: type={item.GetType().Name}, inlines={SummarizeParagraphInlines(pitem)}");
                rti.Content.TextAttributes.RemoveAt(rti.Content.TextAttributes.Count - 1);
                continue;
            }

            // Only logs when placeholder text sits beside real text in the same line; the segment
            // is kept unchanged.
            if (IsPlaceholderText(seg.Content) &&
                line.Segs.Any(s => !string.IsNullOrEmpty(s.Content) && !IsPlaceholderText(s.Content)))
            {
                SafeLogPlaceholderDiag($"{PlaceholderDiagTag} ConvertParagraphToLine PlaceholderRunDetected: " +
                                       $"inlines={SummarizeParagraphInlines(pitem)}, " +
                                       $"segContent=[{seg.Content}]");
            }

            // An inline with no own brushes whose font matches attribute 0 reuses key 0, while its
            // new attribute stays in the list. The first Run of the document owns attribute 0, so
            // it gets key 0 on either branch.
            if (item.Background == null && item.Foreground == null && nta.TextInfo.Font.Family == rti.Content.TextAttributes[0].TextInfo.Font.Family &&
                nta.TextInfo.Font.Size == rti.Content.TextAttributes[0].TextInfo.Font.Size && nta.TextInfo.Font.Style == rti.Content.TextAttributes[0].TextInfo.Font.Style &&
                nta.TextInfo.Font.IsUnderline == rti.Content.TextAttributes[0].TextInfo.Font.IsUnderline)
            {
                seg.AttributeKey = rti.Content.TextAttributes[0].Key;
                line.Segs.Add(seg);
            }
            else
            {
                seg.AttributeKey = nta.Key;
                line.Segs.Add(seg);
            }
        }

        // An empty paragraph still yields one empty segment, so every returned line has at least
        // one segment.
        if (line.Segs.Count == 0)
        {
            line.Segs.Add(new Seg { Content = string.Empty });
        }

        return line;
    }

    private static void TryLogConvertToRichTextInfoDone(int flowDocBlockCount, RichTextInfo richTextInfo)
    {
        // Counts segments whose content equals a placeholder resource and logs a summary, logging
        // again as an anomaly when the count is positive; errors while building these messages are
        // themselves only logged.
        try
        {
            var placeholderSegCount = CountPlaceholderSegs(richTextInfo);
            SafeLogPlaceholderDiag($"{PlaceholderDiagTag} ConvertToRichTextInfo done: " +
                                   $"flowDocBlocks={flowDocBlockCount}, " +
                                   $"paraCount={richTextInfo.Content?.Paragraphs?.Count ?? 0}, " +
                                   $"placeholderSegCount={placeholderSegCount}, " +
                                   $"segs={SummarizeSegs(richTextInfo)}");
            if (placeholderSegCount > 0)
            {
                SafeLogPlaceholderDiag($"{PlaceholderDiagTag} ConvertToRichTextInfo anomaly: " +
                                       $"placeholder remains after conversion, placeholderSegCount={placeholderSegCount}, " +
                                       $"segs={SummarizeSegs(richTextInfo)}");
            }
        }
        catch (Exception ex)
        {
            SafeLogPlaceholderDiag($"{PlaceholderDiagTag} ConvertToRichTextInfo done log failed: {ex.Message}");
        }
    }

    private static string SummarizeParagraphInlines(Paragraph paragraph)
    {
        try
        {
            // Builds "I{index}:{type}[{text}]" parts joined by '|', with \r and \n escaped and
            // text cut to 16 characters plus an ellipsis. For example, a Run "Hello" followed by a
            // LineBreak gives "I0:Run[Hello]|I1:LineBreak[<LB>]"; Spans and other inlines show
            // empty text.
            var parts = new List<string>();
            var index = 0;
            foreach (var inline in paragraph.Inlines)
            {
                string typeName = inline.GetType().Name;
                string content = inline switch
                {
                    Run run => (run.Text ?? string.Empty).Replace("\r", "\\r").Replace("\n", "\\n"),
                    LineBreak => "<LB>",
                    _ => string.Empty
                };

                if (content.Length > 16)
                {
                    content = content.Substring(0, 16) + "…";
                }

                parts.Add($"I{index}:{typeName}[{content}]");
                index++;
            }

            return string.Join("|", parts);
        }
        catch (Exception ex)
        {
            return $"error:{ex.Message}";
        }
    }

    private static bool IsPlaceholderText(string content)
    {
        // Null or empty content never counts as a placeholder; a failed resource lookup is also
        // treated as not a placeholder.
        if (string.IsNullOrEmpty(content))
        {
            return false;
        }

        try
        {
            return content == ResourceDictionaryManager.GetResource("Program_Text_PleaseInput")
                   || content == ResourceDictionaryManager.GetResource("UC_CTextDefault");
        }
        catch
        {
            return false;
        }
    }

    private static int CountPlaceholderSegs(RichTextInfo richTextInfo)
    {
        try
        {
            // Null Lines or Segs count as empty and a null Content or Paragraphs gives 0, while -1
            // marks an exception so a failure can be told apart from zero.
            return richTextInfo.Content?.Paragraphs?
                .SelectMany(p => p.Lines ?? Enumerable.Empty<Line>())
                .SelectMany(l => l.Segs ?? Enumerable.Empty<Seg>())
                .Count(s => IsPlaceholderText(s.Content)) ?? 0;
        }
        catch
        {
            return -1;
        }
    }

    private static string SummarizeSegs(RichTextInfo richTextInfo)
    {
        try
        {
            // Each part is "P{paragraph}L{line}S{segment}:[text]" with text cut to 32 characters,
            // e.g. "P0L1S0:[cd]"; null paragraphs and lines are skipped but still advance the
            // index.
            if (richTextInfo.Content?.Paragraphs == null)
            {
                return "null";
            }

            var parts = new List<string>();
            for (var pi = 0; pi < richTextInfo.Content.Paragraphs.Count; pi++)
            {
                var para = richTextInfo.Content.Paragraphs[pi];
                if (para?.Lines == null)
                {
                    continue;
                }

                for (var li = 0; li < para.Lines.Count; li++)
                {
                    var line = para.Lines[li];
                    if (line?.Segs == null)
                    {
                        continue;
                    }

                    var si = 0;
                    foreach (var seg in line.Segs)
                    {
                        var content = seg?.Content?.Replace("\r", "\\r").Replace("\n", "\\n") ?? string.Empty;
                        if (content.Length > 32)
                        {
                            content = content.Substring(0, 32) + "…";
                        }

                        parts.Add($"P{pi}L{li}S{si}:[{content}]");
                        si++;
                    }
                }
            }

            return string.Join("|", parts);
        }
        catch (Exception ex)
        {
            return $"error:{ex.Message}";
        }
    }

    /// <summary>
    ///     处理文档对象行内容TextAttribute
    /// </summary>
    /// <param name="item"></param>
    /// <param name="ta"></param>
    private void TodoInline(Run item, ref TextAttribute ta)
    {
        // The brushes are cast to SolidColorBrush, so any other brush type throws
        // InvalidCastException out through ConvertParagraphToLine into ConvertToRichTextInfo's
        // catch. Shadow color copies the background color.
        if (item.Background != null)
        {
            ta.TextInfo.BackgroundColor = ((SolidColorBrush)item.Background).Color.ToString();
            ta.TextInfo.ShadowColor = ta.TextInfo.BackgroundColor;
        }
        else
        {
            ta.TextInfo.BackgroundColor = "#00000000";
        }

        if (item.Foreground != null)
        {
            ta.TextInfo.TextColor = ((SolidColorBrush)item.Foreground).Color.ToString();
        }

        // Shadow settings are reset to the same fixed values for every run: disabled, radius 10,
        // offset 2 by 2.
        ta.TextInfo.ShadowEnable = false;
        ta.TextInfo.ShadowRadius = 10;
        ta.TextInfo.ShadowDx = 2;
        ta.TextInfo.ShadowDy = 2;
        var isUnderline = false;
        if (item.TextDecorations != null)
        {
            // Any decoration with an underline location sets the flag, whatever else the
            // collection holds.
            foreach (var textDecoration in item.TextDecorations)
            {
                if (textDecoration.Location == TextDecorationLocation.Underline)
                {
                    isUnderline = true;
                }
            }
        }

        // FontFamily.ToString gives its source string, so "./#Arial" becomes "Arial", reversing
        // the form built in TextAttrToDocRun.
        string fFamily = item.FontFamily.ToString().Replace("./#", "");
        // Convert.ToInt32 rounds the size to the nearest integer with halves going to even, so
        // 12.5 becomes 12; Enum.Parse throws ArgumentException when no member has the upper-cased
        // style name, e.g. "Normal" becomes NORMAL.
        ta.TextInfo.Font = new CustomFont
        {
            Family = [fFamily],
            Size = Convert.ToInt32(item.FontSize),
            Style = (CustomFontStyle)Enum.Parse(typeof(CustomFontStyle), item.FontStyle.ToString().ToUpper()),
            IsUnderline = isUnderline
        };

        // A weight named "Bold" upgrades NORMAL to BOLD and ITALIC to BOLD_ITALIC; the first check
        // fires only on NORMAL, so an italic run is promoted once. Weights with other names, such
        // as "SemiBold", leave the style alone.
        if (item.FontWeight.ToString() == "Bold")
        {
            if (ta.TextInfo.Font.Style == CustomFontStyle.NORMAL)
            {
                ta.TextInfo.Font.Style = CustomFontStyle.BOLD;
            }
        }

        if (item.FontWeight.ToString() == "Bold")
        {
            if (ta.TextInfo.Font.Style == CustomFontStyle.ITALIC)
            {
                ta.TextInfo.Font.Style = CustomFontStyle.BOLD_ITALIC;
            }
        }
    }

    private static float GetLineSpacing(string lineHeight)
    {
        // Blank input gives 0; otherwise "px" is stripped and the rest parsed as an integer, so
        // "24px" gives 24, while "1.5px" throws a FormatException that is logged and gives 0.
        if (string.IsNullOrWhiteSpace(lineHeight))
        {
            return 0;
        }

        try
        {
            return Convert.ToInt32(lineHeight.Replace("px", string.Empty));
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("GetLineSpacing parse error", ex);
            return 0;
        }
    }

    private static int GetLetterSpacing(string letterSpacing)
    {
        if (string.IsNullOrWhiteSpace(letterSpacing))
        {
            return 0;
        }

        try
        {
            // Lower-casing first lets "3PX" parse as 3; any value that is not an integer is logged
            // and gives 0.
            return Convert.ToInt32(letterSpacing.ToLower().Replace("px", string.Empty));
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("GetLetterSpacing parse error", ex);
            return 0;
        }
    }

    /// <summary>
    ///     提取富文本内容
    /// </summary>
    /// <param name="richText"></param>
    /// <returns></returns>
    private string ExtractAttr(string richText, string attrName = "LineHeight")
    {
        // attrName goes into the pattern unescaped, and only the first quoted value is read. For
        // example, LineHeight="18" gives "18px", "0.5" gives "0px" because it is below 1, "20px"
        // is returned as is, and a missing attribute gives "0px".
        var _attr = attrName + "=\"([^\"]*)\"";
        var match = Regex.Match(richText, _attr);
        if (match.Success)
        {
            var attrValue = match.Groups[1].Value;

            if (string.IsNullOrEmpty(attrValue))
            {
                return "0px";
            }

            if (attrValue.Trim().Contains("px"))
            {
                return attrValue;
            }

            if (StringPxToDouble(attrValue) < 1)
            {
                return "0px";
            }

            return attrValue + "px";
        }

        return "0px";
    }

    /// <summary>
    ///     将字符串转换为double
    /// </summary>
    /// <param name="pxStr"></param>
    /// <returns></returns>
    private float StringPxToDouble(string pxStr)
    {
        if (string.IsNullOrWhiteSpace(pxStr))
        {
            return 0;
        }

        try
        {
            var outValue = 0f;
            // Parses with the current culture; input that fails to parse leaves outValue at 0.
            float.TryParse(pxStr.Replace("px", string.Empty).Trim(), out outValue);
            return outValue;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    /// <summary>
    ///     内容重建，用于修改行高
    /// </summary>
    /// <param name="richText"></param>
    /// <param name="newLineHeight"></param>
    /// <returns></returns>
    private string UpdateLineHeight(string richText, string newLineHeight)
    {
        if (string.IsNullOrWhiteSpace(newLineHeight))
        {
            return richText;
        }

        // Only pure digits get "px" appended, e.g. "20" becomes "20px"; any other value without
        // "px", such as "1.5", returns the text unchanged.
        if (!newLineHeight.EndsWith("px") && isNumberic(newLineHeight))
        {
            newLineHeight = newLineHeight + "px";
        }
        else if (!newLineHeight.EndsWith("px"))
        {
            return richText;
        }

        // 定义正则表达式
        var pattern = "LineHeight=\"([^\"]*)\"";
        // 将 newLineHeight 为0 转位 0.1
        if (newLineHeight == "0" || newLineHeight == "0px")
        {
            // Input "0" has already become "0px" above, so both forms end up written as
            // LineHeight="0.1", without "px".
            newLineHeight = "0.1";
        }

        // 使用 Regex.Replace 替换内容
        var result = Regex.Replace(richText, pattern, $"LineHeight=\"{newLineHeight}\"");
        return result;
    }

    /// <summary>
    ///     检查字符串对象是否为数字类型
    /// </summary>
    /// <param name="_string"></param>
    /// <returns></returns>
    private static bool isNumberic(string _string)
    {
        // Empty or null is not numeric; char.IsDigit also accepts non-ASCII decimal digits and
        // rejects signs and points, so "12" passes while "-1" and "1.5" fail.
        if (string.IsNullOrEmpty(_string))
        {
            return false;
        }

        foreach (var ch in _string)
        {
            if (!char.IsDigit(ch))
            {
                return false;
            }
        }

        return true;
    }
}
