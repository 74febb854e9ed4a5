/*
 * Shows a panel of dated text rows at the bottom of the window, filled from a web request. The
 * constructor sizes the panel (full width with no header when IsFenvivikSelector is set), builds a
 * date from the CacheFolder setting and sends a request whose URL ends in that date's Unix
 * seconds. OnRequestFinished parses the response as a JSON array and replaces the rows on the game
 * scheduler. The header bar's handler replays the last response through the same path, and Update
 * and Draw only forward to the panel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.Framework;
using fenvivik.Framework.Graphics.Backgrounds;
using fenvivik.Graphics;
using fenvivik.Graphics.Drawables;
using fenvivik.Graphics.Notifications;
using fenvivik.Graphics.Sprites;
using fenvivik.Graphics.UserInterface;
using fenvivik.Helpers;
using fenvivik_common;
using fenvivik_common.Helpers;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal sealed partial class DatedBanner : DrawableGameComponent
{
	private struct DateParts
	{
		private string text;

		private string link;

		private string date;
	}

	private SlidingPanel panel;

	private int width = 300;

	private int height = 150;

	private int headerHeight = 16;

	public DatedBanner(fenvivik.Framework.Game c, bool IsFenvivikSelector = false)
		: base(c)
	{
		if (IsFenvivikSelector)
		{
			width = GameBase.Window.GetWidth();
			height = 226;
			headerHeight = 0;
		}
		// The panel's top is the window height minus its own height, so it sits flush with the
		// bottom edge.
		panel = new SlidingPanel(new Rectangle(0, GameBase.Window.GetHeight() - height, width, height), Vector2.Zero, true, 0f, MatrixElement.Debounce);
		panel.SetDepth(headerHeight);
		string text = ConfigBindings.CacheFolder.Value;
		// A setting that does not parse as an integer is replaced by a string-table value. The
		// text is then read as four digits of year, two of month and the rest as the day.
		if (!int.TryParse(text, out _))
		{
			text = StringTable.Lookup(1402524410);
		}
		string text2 = text.Substring(0, 4);
		string text3 = text.Substring(4, 2);
		string text4 = text.Substring(6);
		DateTime dateTime = new DateTime(int.Parse(text2), int.Parse(text3), int.Parse(text4));
		// A DateTime of unspecified kind converts to DateTimeOffset as local time, so the seconds
		// sent are those of local midnight on that date.
		pWebRequest request = new pWebRequest(StringTable.Lookup(1402524395) + ((DateTimeOffset)dateTime).ToUnixTimeSeconds(), Array.Empty<object>());
		request.Finished += OnRequestFinished;
		request.Perform();
		Sprite background = new Sprite(GameBase.WhitePixel, Vector2.Zero, 0.5f, true, new Color(50, 50, 50))
		{
			Scale = 1.6f,
			hah = true,
			Size = new Vector2(width, height)
		};
		panel.FrontBuffer.Add(background);
		if (!IsFenvivikSelector)
		{
			TextSprite header = new TextSprite(LocalisationManager.GetString(FenvivikString.Menu_Online), 10f, new Vector2(3f, 3f), Vector2.Zero, 0.9992f, true, Color.White, false)
			{
				hah = true
			};
			header.SetBold(true);
			panel.FrontBuffer.Add(header);
			background = new Sprite(GameBase.WhitePixel, Vector2.Zero, 0.9991f, true, new Color(70, 70, 70))
			{
				Scale = 1.6f,
				hah = true,
				Size = new Vector2(width, headerHeight),
				Opacity = 0.8f,
				IsClickable = true,
				HoverEffect = new Transformation(new Color(70, 70, 70), new Color(80, 80, 80), 0, 50)
			};
			// This binds the (object, EventArgs) overload, which rebuilds the rows from the stored
			// last response.
			background.AddHoverHandler(OnRequestFinished);
			panel.FrontBuffer.Add(background);
		}
	}

	protected override void Dispose(bool c)
	{
		panel.Dispose();
		base.Dispose(c);
	}

	public override void Draw()
	{
		panel.Draw();
		base.Draw();
	}

	public override void Update()
	{
		panel.Update();
		base.Update();
	}

	private pWebRequest lastRequest;

	private System.Collections.Generic.List<Sprite> entrySprites = new System.Collections.Generic.List<Sprite>();

	/// <summary>
	/// The response is a JSON array of entries with text, link and date; each becomes a row below
	/// the header, and a row with a link opens it when clicked.
	/// </summary>
	private void OnRequestFinished(pWebRequest request, Exception e)
	{
		// The request is stored before the error check, so a later replay reuses even a failed
		// request; its body then fails to parse and the method returns.
		lastRequest = request;
		if (e != null)
			return;
		JArray entries;
		try
		{
			entries = JArray.Parse(request.ResponseString);
		}
		catch (JsonException)
		{
			return;
		}
		// Rows are built on the scheduler. Old rows are removed first, so a replay does not stack
		// a second copy.
		GameBase.Scheduler.Add(delegate
		{
			foreach (Sprite s in entrySprites)
				panel.FrontBuffer.Remove(s);
			entrySprites.Clear();
			// Rows start 3 below the header and step down by 14. Three entries under a 16-pixel
			// header sit at 19, 33 and 47, and the content height becomes 61.
			float y = headerHeight + 3;
			foreach (JToken entry in entries)
			{
				string link = (string)entry["link"];
				// A missing date or text gives an empty cell. The date fills a 60-wide column at x
				// 3, and the text takes the rest of the width from x 64.
				TextSprite date = new TextSprite((string)entry["date"] ?? string.Empty, 9f, new Vector2(3f, y + 1f), new Vector2(60f, 0f), 0.9993f, true, new Color(180, 180, 180), false) { hah = true };
				TextSprite text = new TextSprite((string)entry["text"] ?? string.Empty, 10f, new Vector2(64f, y), new Vector2(width - 67, 0f), 0.9993f, true, Color.White, false) { hah = true };
				if (!string.IsNullOrEmpty(link))
				{
					text.IsClickable = true;
					text.HoverEffect = new Transformation(Color.White, new Color(254, 220, 97), 0, 50);
					text.OnClick += delegate { GameBase.SelectFile(link); };
				}
				entrySprites.Add(date);
				entrySprites.Add(text);
				panel.FrontBuffer.Add(date);
				panel.FrontBuffer.Add(text);
				y += 14f;
			}
			panel.SetContentSize(new Vector2(width, y));
		});
	}

	/// <summary>
	/// Shows the last response again.
	/// </summary>
	private void OnRequestFinished(object sender, EventArgs e)
	{
		// Nothing happens until a first request has finished.
		if (lastRequest != null)
			OnRequestFinished(lastRequest, null);
	}
}
