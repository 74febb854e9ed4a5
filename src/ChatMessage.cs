/*
 * A chat line: sender, text, colour and optionally the author's user data. It is stamped with its
 * creation time and wraps at 80% of the scaled window width minus 5.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik_common.Helpers;

internal sealed class ChatMessage : ICloneable
{
    internal Color TextColor;
    internal string Content;
    internal string Sender;
    internal LobbyMatchData Author;
    internal LinkFormatterResult Links;
    LinkedText linkedText;
    internal DateTime Timestamp = DateTime.Now;
    internal int LineHeight = 12;
    internal float MaxWidth = GameBase.Window.ScaledWidth() * 0.8f - 5f;

    internal ChatMessage(LobbyMatchData author, string sender, string content, Color textColor)
    {
        Author = author;
        Sender = sender;
        Content = content;
        TextColor = textColor;
    }

    internal ChatMessage(string sender, string content, Color textColor)
    {
        Sender = sender;
        Content = content;
        TextColor = textColor;
    }

    public object Clone()
    {
        // Copies only the four constructor values; the copy gets a new timestamp and no links or
        // formatted text.
        return new ChatMessage(Author, Sender, Content, TextColor);
    }
}
