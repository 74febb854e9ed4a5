/// <summary>
/// Saves and restores one storyboard item's flip state. IsStorageEmpty reads the first changed item
/// and saves its horizontal flip or its vertical flip, depending on the modifier. Horizontal is
/// checked first, and NotSupportedException is thrown when neither modifier is set. ApplyState
/// writes the saved flag back to that item's sprite and selects the item. HasBackupData reports
/// true in every case.
/// </summary>
internal sealed class FlipAction : fenvivik.GameModes.Edit.Records.EventAction
{
    private bool flipHorizontal;

    private bool flipVertical;

    internal FlipAction(fenvivik.GameModes.Edit.Records.EventRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier) : base(record, modifier)
    {
        this.Type = fenvivik.GameModes.Edit.Records.ActionType.Flip;
    }

    internal override bool IsStorageEmpty()
    {
        TimelineItem item = (TimelineItem)this.changedObjects[0];

        if (this.HasModifier(fenvivik.GameModes.Edit.Records.Modifier.Horizontal))
        {
            this.flipHorizontal = item.Sprite.FlipHorizontal;
        }
        else
        {
            if (this.HasModifier(fenvivik.GameModes.Edit.Records.Modifier.Vertical))
            {
                this.flipVertical = item.Sprite.IsFlippedVertical();
            }
            else
            {
                throw new System.NotSupportedException();
            }
        }

        return true;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal override bool HasBackupData()
    {
        return true;
    }

    internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
    {
        TimelineItem item = (TimelineItem)this.changedObjects[0];

        if (this.HasModifier(fenvivik.GameModes.Edit.Records.Modifier.Horizontal))
        {
            item.Sprite.FlipHorizontal = this.flipHorizontal;
        }
        else
        {
            if (this.HasModifier(fenvivik.GameModes.Edit.Records.Modifier.Vertical))
            {
                item.Sprite.SetFlipVertical(this.flipVertical);
            }
        }

        this.SelectStoryboardObject(item);
    }
}
