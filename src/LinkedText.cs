/*
 * Lays out one chat message as a sender name followed by its content, with translucent clickable
 * boxes over links and inline images for emoji links. The constructor builds both text sprites and
 * shifts the content right by the sender's width. It then reads the target text's per-character
 * boxes and line starts and adds one box for each line a link spans; AddLinkSegment creates each
 * box and wires its hover and click. Every sprite to draw is collected in sprites. Any exception
 * while placing links is swallowed, so the message is then shown without them.
 */
using System.Collections.Generic;
using fenvivik.Graphics.Skinning;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Vector2 = Microsoft.Xna.Framework.Vector2;

internal sealed partial class LinkedText
{
    private TextSprite contentText;
    private TextSprite senderText;
    private Color senderColour;
    private float textSize;
    internal readonly List<Sprite> sprites = new List<Sprite>();
    private Color linkColour = new Color((byte)104, (byte)137, (byte)255);

    public LinkedText(Vector2 position, float depth, float size, float width, ChatMessage message, FontFace style)
    {
        textSize = size;
        senderText = new TextSprite(string.Empty, size, position, new Vector2(width, 0f), depth, true, Color.White, true);
        contentText = new TextSprite(string.Empty, size, position, new Vector2(width, 0f), depth, true, Color.White, true);
        senderText.SetFont(style);
        contentText.SetFont(style);

        int lineIndex;
        int lastChar;
        float x;
        System.Drawing.RectangleF[] characterRects;
        TextSprite target;
        List<int> lineStarts;
        int lineEnd;

        // An action message has a sender longer than 8 characters with '*' at index 7 and empty
        // content; its links are then measured on the sender sprite instead of the content.
        bool isAction = message.Sender.Length > 8 && message.Sender[7] == '*' && message.Content.Length == 0;
        senderColour = message.TextColor;
        contentText.SetText(message.Content);
        senderText.SetText(message.Sender);
        senderText.Tint = senderColour;
        senderText.IsClickable = !isAction && message.Author != null;
        senderText.Parent = message.Author;
        senderText.AddClickHandler(new System.EventHandler(OnSenderClick));
        senderText.AddHoverLostHandler(new System.EventHandler(OnSenderHoverLost));
        senderText.AddHoverHandler(new System.EventHandler(PlayfieldState.OnSenderHover));
        senderText.IsHidden = true;

        // The content starts at least 50 units right of the sender: a sender 32 wide gives x = 50,
        // one 70 wide gives 70. Velocity and Offset both move by x and maxSize shrinks by x, so
        // wrapped content stays inside the original width.
        x = System.Math.Max(50f, senderText.MeasureText().X);
        contentText.Velocity.X += x;
        contentText.Offset.X += x;
        contentText.maxSize.X -= x;

        target = isAction ? senderText : contentText;

        // A fully transparent sender colour leaves the sender sprite out of sprites, so it is
        // never drawn.
        if (message.TextColor.A != 0)
        {
            sprites.Add(senderText);
        }
        sprites.Add(contentText);

        try
        {
            if (target.GetText().Length > 0 && message.Links != null && message.Links.Links.Count > 0)
            {
                characterRects = target.GetCharacterBoxes();
                lineStarts = target.GetLineStarts(characterRects);
                List<Sprite> segments;
                int segmentStart;
                float emojiX;
                string codeText;
                Sprite emoji;
                float segmentWidth;
                float segmentX;

                foreach (fenvivik_common.Helpers.Link link in message.Links.Links)
                {
                    // A two-character URL beginning with the high surrogate U+D83D becomes an
                    // image. Its texture name ends with the numeric value of the second char. Its
                    // x is the sender offset plus the width of the text before the link, less 4 at
                    // index 0 or 1 elsewhere: 50 + 20 - 1 gives 69.
                    if (link.Url.IndexOf('\uD83D') == 0 && link.Url.Length == 2)
                    {
                        emojiX = (int)(x + target.MeasurePart(0, link.Index).X - (link.Index == 0 ? 4 : 1));
                        int code = link.Url[1];
                        codeText = code.ToString();
                        emoji = new Sprite(TextureLoader.Load(StringTable.Lookup(1402550683) + codeText, SkinSource.All, null), SpriteType.Stage, Anchor.TopLeft, Origin2.Default, senderText.Velocity + new Vector2(emojiX, 0f), 0.975f, true, Color.White, null);
                        sprites.Add(emoji);
                    }
                    else
                    {
                        lineIndex = lineStarts.BinarySearch(link.Index);
                        if (lineIndex < 0)
                        {
                            lineIndex = ~lineIndex - 1;
                        }
                        segments = new List<Sprite>();
                        lineEnd = link.Index;
                        // Each pass covers the link's part on one line, ending at the next line
                        // start or at the text's end. A link at 30 of length 20, with a line
                        // starting at 40, gives segments 30 to 39 and 40 to 49.
                        while (lineEnd < link.Index + link.Length)
                        {
                            lineEnd = System.Math.Min(lineIndex >= lineStarts.Count - 1 ? target.GetText().Length : lineStarts[lineIndex + 1], link.Index + link.Length);
                            segmentStart = System.Math.Max(lineStarts[lineIndex], link.Index);
                            lastChar = lineEnd - 1;
                            // Trailing characters whose box is all zero are stepped over, so the
                            // box ends at the last character that has a box, but never before the
                            // segment's first character.
                            while (lastChar > segmentStart && characterRects[lastChar].Width == 0f && characterRects[lastChar].Height == 0f && characterRects[lastChar].X == 0f && characterRects[lastChar].Y == 0f)
                            {
                                lastChar--;
                            }
                            // The box reaches 1 unit past its characters on each side and sits
                            // size times the line number down.
                            segmentX = characterRects[segmentStart].X - 1f;
                            System.Drawing.RectangleF lastRect = characterRects[lastChar];
                            segmentWidth = lastRect.X + lastRect.Width - segmentX + 1f;
                            segments.Add(AddLinkSegment(link, segments, new Vector2(segmentX, size * lineIndex + 1f), new Vector2(segmentWidth, size)));
                            lineIndex++;
                        }
                    }
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// A click on the sender's name opens a private chat with them.
    /// </summary>
    private void OnSenderClick(object sender, System.EventArgs e)
    {
        // Parent holds the message's author; only a LobbyMatchData author who is not the current
        // user opens a chat.
        if (senderText.Parent is LobbyMatchData user && user.UserId != fenvivik.GameBase.User.UserId)
            PlayfieldState.OpenPrivate(user.GetDisplayName());
    }

    /// <summary>
    /// Restores the sender colour saved at construction.
    /// </summary>
    private void OnSenderHoverLost(object sender, System.EventArgs e) => senderText.Tint = senderColour;

    /// <summary>
    /// A clickable box over one line's part of a link; hovering lights up every part of it.
    /// </summary>
    private Sprite AddLinkSegment(fenvivik_common.Helpers.Link link, List<Sprite> segments, Vector2 position, Vector2 size)
    {
        TextSprite target = contentText;
        // Boxes are placed relative to the content sprite's position even when the link was
        // measured on the sender sprite.
        Sprite segment = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Stage, Anchor.TopLeft, Origin2.Default, target.Velocity + position, 0.974f, true, linkColour, null);
        segment.Size = size * 1.6f;
        segment.Opacity = 0.25f;
        segment.HoverText = link.Url;
        // All boxes of one link share the segments list. The constructor adds each box to it after
        // this method returns, so once construction ends, hovering any box lights up every part of
        // the link.
        segment.AddHoverHandler((s, e) => segments.ForEach(x => x.Opacity = 0.5f));
        segment.AddHoverLostHandler((s, e) => segments.ForEach(x => x.Opacity = 0.25f));
        segment.AddClickHandler((s, e) =>
        {
            try
            {
                // Process.Start hands the URL to the system's default handler; a failure is shown
                // as a notification instead of being thrown.
                System.Diagnostics.Process.Start(link.Url);
            }
            catch (System.Exception ex)
            {
                NotificationHub.Show(ex.Message);
            }
        });
        sprites.Add(segment);
        return segment;
    }
}
