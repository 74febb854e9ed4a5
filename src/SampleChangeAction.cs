internal sealed partial class SampleChangeAction : HitObjectAction2
{
    internal SampleChangeAction(fenvivik.GameModes.Edit.Records.HitObjectRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier = fenvivik.GameModes.Edit.Records.Modifier.None) : base(record, modifier)
    {
        this.Type = fenvivik.GameModes.Edit.Records.ActionType.ChangeSoundSample;
    }

    /// <summary>
    /// Records the current samples of every changed object before the edit. The modifier decides
    /// what is kept. ChangeAll keeps head and tail sprites plus both slider sample lists. SampleSet
    /// keeps head sprites and segment samples. SampleSetAddition keeps tail sprites and repeat
    /// samples.
    /// </summary>
    internal override bool IsStorageEmpty()
    {
        // A None modifier is rejected outright, and so is a record with no new objects.
        if (this.HasModifier(fenvivik.GameModes.Edit.Records.Modifier.None))
        {
            throw new System.Exception(StringTable.Lookup(1402523996));
        }

        if (!this.hasNewData)
        {
            throw new fenvivik.GameModes.Edit.Records.Action.NotEnoughObjectsException(StringTable.Lookup(1402524154));
        }

        this.StoreSelectedPoints(false);
        if (this.HasModifier(fenvivik.GameModes.Edit.Records.Modifier.ChangeAll))
        {
            // The lists are created only when initializeStorage is set; otherwise Mutate appends
            // to the existing ones.
            if (this.initializeStorage)
            {
                this.addedObjects2 = new System.Collections.Generic.List<fenvivik.GameModes.Edit.Records.HitObjectRecord.ObjectBatch>();
                this.removedObjects2 = new System.Collections.Generic.List<fenvivik.GameModes.Edit.Records.HitObjectRecord.ObjectBatch>();
                this.oldStates = new System.Collections.Generic.List<fenvivik.GameModes.Edit.Records.HitObjectRecord.ObjectBatch>();
                this.newStates = new System.Collections.Generic.List<fenvivik.GameModes.Edit.Records.HitObjectRecord.ObjectBatch>();
            }

            // StoreAllSamples fills all four lists for each object, in the same order as the
            // single-kind branches, so index i in addedObjects2 and removedObjects2 is the i-th
            // changed object.
            this.Mutate(new HitObjectAction.HitObjectHandler(this.StoreAllSamples));
        }
        else
        {
            if (this.HasModifier(fenvivik.GameModes.Edit.Records.Modifier.SampleSet))
            {
                if (this.initializeStorage)
                {
                    this.addedObjects2 = new System.Collections.Generic.List<fenvivik.GameModes.Edit.Records.HitObjectRecord.ObjectBatch>();
                    this.oldStates = new System.Collections.Generic.List<fenvivik.GameModes.Edit.Records.HitObjectRecord.ObjectBatch>();
                }

                this.Mutate(new HitObjectAction.HitObjectHandler(this.StoreSampleSets));
            }
            else
            {
                if (this.HasModifier(fenvivik.GameModes.Edit.Records.Modifier.SampleSetAddition))
                {
                    if (this.initializeStorage)
                    {
                        this.removedObjects2 = new System.Collections.Generic.List<fenvivik.GameModes.Edit.Records.HitObjectRecord.ObjectBatch>();
                        this.newStates = new System.Collections.Generic.List<fenvivik.GameModes.Edit.Records.HitObjectRecord.ObjectBatch>();
                    }

                    this.Mutate(new HitObjectAction.HitObjectHandler(this.StoreAdditionSets));
                }
            }
        }

        return true;
    }

    internal override void ReleaseStorage()
    {
        // Hands removeList exactly the lists that its modifier filled, then clears StoredIndices
        // before the base release.
        if (this.HasModifier(fenvivik.GameModes.Edit.Records.Modifier.ChangeAll))
        {
            this.removeList.Add(this.addedObjects2);
            this.removeList.Add(this.removedObjects2);
            this.removeList.Add(this.oldStates);
            this.removeList.Add(this.newStates);
        }
        else
        {
            if (this.HasModifier(fenvivik.GameModes.Edit.Records.Modifier.SampleSet))
            {
                this.removeList.Add(this.addedObjects2);
                this.removeList.Add(this.oldStates);
            }
            else
            {
                if (this.HasModifier(fenvivik.GameModes.Edit.Records.Modifier.SampleSetAddition))
                {
                    this.removeList.Add(this.removedObjects2);
                    this.removeList.Add(this.newStates);
                }
            }
        }

        this.StoredIndices = null;
        base.ReleaseStorage();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal override bool HasBackupData()
    {
        // Two cursors: num counts every changed object and indexes the head and tail batches,
        // while num2 counts sliders only and indexes the sample-list batches. For objects [circle,
        // slider, circle, slider], the sliders are at num 1 and 3 but num2 0 and 1.
        int num = 0;
        int num2 = 0;
        // Reports true at the first difference between live and stored data: a head or tail sprite
        // that is no longer the same object, a slider sample list of another length, or any sample
        // that differs. It returns false when everything matches.
        if (this.HasModifier(fenvivik.GameModes.Edit.Records.Modifier.ChangeAll))
        {
            foreach (HitObject2 hitObject in this.changedObjects)
            {
                fenvivik.GameModes.Edit.Records.HitObjectRecord.ObjectBatch current = this.addedObjects2[num];
                fenvivik.GameModes.Edit.Records.HitObjectRecord.ObjectBatch current2 = this.removedObjects2[num];
                if (hitObject.HeadSprite != current.ItemAt(0) || hitObject.TailSprite != current2.ItemAt(0))
                {
                    return true;
                }

                SliderObject slider = (object)hitObject as SliderObject;
                if (slider != null)
                {
                    current = this.oldStates[num2];
                    current2 = this.newStates[num2];
                    // Lengths are compared first, so SamplesDiffer, which walks the live list,
                    // never asks a batch for an index it does not have.
                    if (slider.SegmentSamples.Count != current.objects.Count || slider.RepeatSamples.Count != current2.objects.Count)
                    {
                        return true;
                    }

                    if (this.SamplesDiffer(slider.SegmentSamples, current) || this.SamplesDiffer(slider.RepeatSamples, current2))
                    {
                        return true;
                    }

                    num2++;
                }

                num++;
            }

            return false;
        }
        else
        {
            // Same walk, checking only heads and segment samples.
            if (this.HasModifier(fenvivik.GameModes.Edit.Records.Modifier.SampleSet))
            {
                foreach (HitObject2 hitObject2 in this.changedObjects)
                {
                    fenvivik.GameModes.Edit.Records.HitObjectRecord.ObjectBatch current3 = this.addedObjects2[num];
                    if (hitObject2.HeadSprite != current3.ItemAt(0))
                    {
                        return true;
                    }

                    SliderObject slider2 = (object)hitObject2 as SliderObject;
                    if (slider2 != null)
                    {
                        current3 = this.oldStates[num2];
                        if (slider2.SegmentSamples.Count != current3.objects.Count)
                        {
                            return true;
                        }

                        if (this.SamplesDiffer(slider2.SegmentSamples, current3))
                        {
                            return true;
                        }

                        num2++;
                    }

                    num++;
                }

                return false;
            }
            else
            {
                // Same walk, checking only tails and repeat samples.
                if (this.HasModifier(fenvivik.GameModes.Edit.Records.Modifier.SampleSetAddition))
                {
                    foreach (HitObject2 hitObject3 in this.changedObjects)
                    {
                        fenvivik.GameModes.Edit.Records.HitObjectRecord.ObjectBatch current4 = this.removedObjects2[num];
                        if (hitObject3.TailSprite != current4.ItemAt(0))
                        {
                            return true;
                        }

                        SliderObject slider3 = (object)hitObject3 as SliderObject;
                        if (slider3 != null)
                        {
                            current4 = this.newStates[num2];
                            if (slider3.RepeatSamples.Count != current4.objects.Count)
                            {
                                return true;
                            }

                            if (this.SamplesDiffer(slider3.RepeatSamples, current4))
                            {
                                return true;
                            }

                            num2++;
                        }

                        num++;
                    }

                    return false;
                }
            }
        }

        // Any other modifier counts as having data.
        return true;
    }

    internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
    {
        // Each stored batch is swapped with the live value it was taken from. The objects are
        // walked in storage order with the same two cursors as HasBackupData.
        int num = 0;
        int num2 = 0;
        if (this.HasModifier(fenvivik.GameModes.Edit.Records.Modifier.ChangeAll))
        {
            foreach (HitObject2 hitObject in this.changedObjects)
            {
                fenvivik.Helpers.ListHelper.Swap<HitObjectItem>(this.addedObjects2[num].objects, 0, ref hitObject.HeadSprite);
                fenvivik.Helpers.ListHelper.Swap<HitObjectItem>(this.removedObjects2[num].objects, 0, ref hitObject.TailSprite);
                SliderObject slider = (object)hitObject as SliderObject;
                if (slider != null)
                {
                    fenvivik.Helpers.ListHelper.Swap<HitObjectItem>(this.oldStates[num2].objects, slider.SegmentSamples);
                    fenvivik.Helpers.ListHelper.Swap<HitObjectItem>(this.newStates[num2].objects, slider.RepeatSamples);
                    // After both slider lists change, FillEdgeSamples runs on the slider; the
                    // single-kind branches instead call FitSamplesToRepeats on the list they
                    // swapped.
                    slider.FillEdgeSamples();
                    num2++;
                }

                num++;
            }
        }
        else
        {
            if (this.HasModifier(fenvivik.GameModes.Edit.Records.Modifier.SampleSet))
            {
                foreach (HitObject2 hitObject2 in this.changedObjects)
                {
                    fenvivik.Helpers.ListHelper.Swap<HitObjectItem>(this.addedObjects2[num].objects, 0, ref hitObject2.HeadSprite);
                    SliderObject slider2 = (object)hitObject2 as SliderObject;
                    if (slider2 != null)
                    {
                        fenvivik.Helpers.ListHelper.Swap<HitObjectItem>(this.oldStates[num2].objects, slider2.SegmentSamples);
                        this.FitSamplesToRepeats<HitObjectItem>(slider2, slider2.SegmentSamples);
                        num2++;
                    }

                    num++;
                }
            }
            else
            {
                if (this.HasModifier(fenvivik.GameModes.Edit.Records.Modifier.SampleSetAddition))
                {
                    foreach (HitObject2 hitObject3 in this.changedObjects)
                    {
                        fenvivik.Helpers.ListHelper.Swap<HitObjectItem>(this.removedObjects2[num].objects, 0, ref hitObject3.TailSprite);
                        SliderObject slider3 = (object)hitObject3 as SliderObject;
                        if (slider3 != null)
                        {
                            fenvivik.Helpers.ListHelper.Swap<HitObjectItem>(this.newStates[num2].objects, slider3.RepeatSamples);
                            this.FitSamplesToRepeats<HitObjectItem>(slider3, slider3.RepeatSamples);
                            num2++;
                        }

                        num++;
                    }
                }
            }
        }

        // Afterwards the changed objects are reselected, stored slider points are reselected on
        // the first changed object when there are any, and the editor layer is marked dirty.
        ActiveManager.Editor.ModeLayer.SelectObjects(this.changedObjects);
        if (this.StoredIndices != null && this.StoredIndices.Count > 0)
        {
            ActiveManager.Editor.ModeLayer.SelectPoints((SliderObject)this.changedObjects[0], this.StoredIndices, 0);
        }

        ActiveManager.Editor.ModeLayer.MarkDirty();
    }

    /// <summary>
    /// Head and segment data are stored before tail and repeat data, the same split the SampleSet
    /// and SampleSetAddition branches use.
    /// </summary>
    private void StoreAllSamples(HitObject2 hitObject)
    {
        StoreSampleSets(hitObject);
        StoreAdditionSets(hitObject);
    }

    private void StoreSampleSets(HitObject2 hitObject)
    {
        // Appends one batch per object to addedObjects2, but adds to oldStates only for sliders,
        // which is why the slider lists need their own index.
        this.addedObjects2.Add(new fenvivik.GameModes.Edit.Records.HitObjectRecord.ObjectBatch(hitObject.HeadSprite));
        SliderObject slider = hitObject as SliderObject;
        if (slider != null)
        {
            this.oldStates.Add(new fenvivik.GameModes.Edit.Records.HitObjectRecord.ObjectBatch(slider.SegmentSamples));
        }
    }

    private void StoreAdditionSets(HitObject2 hitObject)
    {
        // Tail and repeat counterpart of StoreSampleSets, filling removedObjects2 and newStates.
        this.removedObjects2.Add(new fenvivik.GameModes.Edit.Records.HitObjectRecord.ObjectBatch(hitObject.TailSprite));
        SliderObject slider = hitObject as SliderObject;
        if (slider != null)
        {
            this.newStates.Add(new fenvivik.GameModes.Edit.Records.HitObjectRecord.ObjectBatch(slider.RepeatSamples));
        }
    }

    private bool SamplesDiffer(System.Collections.Generic.List<HitObjectItem> samples, fenvivik.GameModes.Edit.Records.HitObjectRecord.ObjectBatch batch)
    {
        // Compares item by item with != over the live list's length, and the callers check lengths
        // first. An empty list never differs.
        for (int i = 0; i < samples.Count; i++)
        {
            if (samples[i] != batch.ItemAt(i))
            {
                return true;
            }
        }
        return false;
    }
}
