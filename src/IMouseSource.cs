/*
 * Mouse abstraction that gets or sets the position as a Vector2 and reads five buttons, each as a
 * nullable ButtonState.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Runtime.CompilerServices;

internal interface IMouseSource
{
    void SetPosition(Vector2 position);
    Vector2 GetPosition();
    ButtonState? GetLeftButton();
    ButtonState? GetRightButton();
    ButtonState? GetMiddleButton();
    ButtonState? GetXButton1();
    ButtonState? GetXButton2();
}
