/*
 * Displays text that may contain Persian characters, keeping the caller's string in RawText and
 * writing a processed, line-broken copy into the base Text. The setter picks PersianFont or
 * EnglishFont depending on whether PersianMap.HasPersianChar finds Persian characters, then calls
 * updateTextLayout. That method runs getLinedText, cut to LineLimit lines when LineLimit is
 * positive, and writes the result through PersianMap.FixPersian. Layout is rebuilt whenever the
 * rect size changes or vertical layout is computed, because line breaks depend on the rect's
 * width.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/PersianText")]
public class PersianText : Text
{
	[HideInInspector]
	public string RawText = "";

	[HideInInspector]
	public string SetterText = "";

	[HideInInspector]
	public int LineLimit = -1;

	public Font EnglishFont;

	public Font PersianFont;

	private TextGenerator predictGen;

	protected override void Awake()
	{
		base.Awake();
		if (EnglishFont == null)
		{
			EnglishFont = base.font;
		}
		if (PersianFont == null)
		{
			PersianFont = base.font;
		}
	}

	public override string text
	{
		get
		{
			string text = RawText ?? "";
			if (!PersianMap.HasPersianChar(text))
			{
				return text;
			}
			// Recomputed on every read from RawText and the current rect size.
			return getLinedText(text, base.rectTransform.rect.size);
		}
		set
		{
			RawText = value;
			if (EnglishFont == null)
			{
				EnglishFont = base.font;
			}
			if (PersianFont == null)
			{
				PersianFont = base.font;
			}
			base.font = (PersianMap.HasPersianChar(RawText) ? PersianFont : EnglishFont);
			updateTextLayout();
		}
	}

	/// <summary>
	/// Finds line breaks by laying out a reversed copy with a TextGenerator, inserting '\n' where
	/// the generator starts each new line, then reversing the result back.
	/// </summary>
	private string getLinedText(string txt, Vector2 rectSize, bool verticalLayout = false)
	{
		if (string.IsNullOrEmpty(txt))
		{
			return txt;
		}
		txt = txt.Replace("\r\n", "\n");
		string text = PersianMap.FixPersian(txt);
		string textForTest = PersianMap.FixPersian(txt, fixAtHeadForLine: true);
		// Skips measuring when the head-fixed form equals the input or the input has at most one
		// character.
		if (textForTest == txt || txt.Length <= 1)
		{
			return text;
		}
		TextGenerationSettings generationSettings;
		if (predictGen == null)
		{
			predictGen = new TextGenerator();
			generationSettings = GetGenerationSettings(rectSize);
		}
		else
		{
			generationSettings = GetGenerationSettings(rectSize);
		}
		generationSettings.richText = supportRichText;
		try
		{
			// Reversing the characters and then the line order reverses each line while keeping
			// the lines in order: "ab\ncd" becomes "dc\nba" and then "ba\ndc".
			textForTest = textForTest.Reverse().ReverseLines();
			predictGen.Populate(textForTest, generationSettings);
		}
		catch (ArgumentException)
		{
			// If layout throws, the fixed text is returned without measured breaks.
			return text;
		}
		string linedText = "";
		List<UILineInfo> lines = predictGen.lines as List<UILineInfo>;
		if (lines == null)
		{
			return null;
		}
		if (lines.Count <= 1)
		{
			return text;
		}
		int line = 1;
		for (int i = 0; i < textForTest.Length; i++)
		{
			// A line starting at character 5 gets '\n' added at i = 4, and a space or newline at
			// that spot is dropped.
			if (line < predictGen.lineCount && i == lines[line].startCharIdx - 1)
			{
				line++;
				linedText += "\n";
				if ("\n ".Contains(textForTest[i].ToString()))
				{
					continue;
				}
			}
			linedText += textForTest[i].ToString();
		}
		// Undoes the per-line reversal from before layout, so the text reads in its original order
		// with the new breaks kept.
		return linedText.Reverse().ReverseLines();
	}

	/// <summary>
	/// Keeps the first lineLimit lines and adds "\n..." when any are cut, so five lines with a
	/// limit of 3 give three lines followed by "...".
	/// </summary>
	public string GetLimitedLinedText(string txt, int lineLimit, bool verticalLayout = false)
	{
		string[] lines = getLinedText(txt, base.rectTransform.rect.size, verticalLayout).Split('\n');
		List<string> keptLines = new List<string>();
		for (int i = 0; i < lineLimit; i++)
		{
			if (i >= lines.Length)
			{
				break;
			}
			keptLines.Add(lines[i]);
		}
		string text = string.Join("\n", keptLines.ToArray());
		if (keptLines.Count != lines.Length)
		{
			text += "\n...";
		}
		return text;
	}

	/// <summary>
	/// Writes to base.text so RawText keeps the original string; the default LineLimit of -1 means
	/// no limit.
	/// </summary>
	private void updateTextLayout(bool verticalLayout = false)
	{
		if (RawText != null)
		{
			if (LineLimit > 0)
			{
				base.text = PersianMap.FixPersian(GetLimitedLinedText(RawText, LineLimit, verticalLayout));
			}
			else
			{
				base.text = PersianMap.FixPersian(getLinedText(RawText, base.rectTransform.rect.size, verticalLayout));
			}
		}
	}

	protected override void OnRectTransformDimensionsChange()
	{
		base.OnRectTransformDimensionsChange();
		if (!string.IsNullOrEmpty(RawText))
		{
			updateTextLayout();
		}
	}

	public override void CalculateLayoutInputVertical()
	{
		base.CalculateLayoutInputVertical();
		if (!string.IsNullOrEmpty(RawText))
		{
			updateTextLayout(verticalLayout: true);
		}
	}
}
