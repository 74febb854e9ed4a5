using fenvivik.GameModes.Edit.Modding;
using fenvivik.GameModes.Edit.Modding.TimingModding;
using fenvivik.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Configuration;
using fenvivik.Graphics;
using fenvivik.Graphics.Primitives;
using fenvivik.Graphics.Skinning;
using fenvivik.Graphics.Sprites;
using fenvivik.GameModes.Ranking;
using fenvivik.GameplayOverlayElements;
using fenvivik_common;
internal sealed class EmptyStringGuard : ActionRecord
{
	public EmptyStringGuard(string ErrMsg)
	{
		// Throws when the message is non-empty. Only an empty message builds the record.
		if (ErrMsg.Length > 0)
		{
			throw new ArgumentException(StringTable.Lookup(1402515474) + ErrMsg);
		}
	}

	internal override EventKey GetSnapshot() => EventKey.Passing;

	internal override void Apply(TimelineItem item, RangeEffect effect, Sprite sprite) => AddEffect(item, effect, GetSnapshot());
}
internal abstract partial class HitObjectManager : fenvivik.GameplayElements.HitObjectManagerBase, IDisposable
{
	internal delegate void ObjectEventHandler(HitResult result, string message, HitObject2 hitObject);

	public override fenvivik.GameplayElements.Beatmaps.BeatmapBase GetBeatmap()
	{
		return this.Beatmap;
	}

	public override System.Collections.Generic.List<fenvivik.GameplayElements.HitObjects.HitObjectBase> GetHitObjects()
	{
		System.Collections.Generic.List<fenvivik.GameplayElements.HitObjects.HitObjectBase> list = new System.Collections.Generic.List<fenvivik.GameplayElements.HitObjects.HitObjectBase>();
		foreach (HitObject2 current in this.HitObjects)
		{
			list.Add((fenvivik.GameplayElements.HitObjects.HitObjectBase)current.Clone());
		}
		return list;
	}

	public override double SliderVelocityAt(int time)
	{
		// Any non-positive value falls back to the base velocity below, which avoids dividing by
		// zero or by a negative.
		double localBeatLengthAt = this.Beatmap.GetSliderVelocityAt((double)time, true);
		if (localBeatLengthAt > 0.0)
		{
			// Example: with tick rate 1 and a value of 500, the result is
			// SliderScoringPointDistance × 1 × (1000 / 500), that is, twice the base.
			return HitObjectManager.SliderScoringPointDistance * (double)this.Beatmap.DifficultySliderTickRate * (1000.0 / localBeatLengthAt);
		}
		return HitObjectManager.SliderScoringPointDistance * (double)this.Beatmap.DifficultySliderTickRate;
	}

	public override double AdjustDifficulty(double d)
	{
		// Moves the mod-adjusted value (jpr with factor 1.3) from 0..10 onto -1..1, centred on 5.
		// For example, 7.5 maps to 0.5.
		return (ApplyModsToDifficulty(d, 1.3, (fenvivik_common.Mods)this.ActiveMods) - 5.0) / 5.0;
	}

	public override double MapDifficultyRange(double val, double min, double mid, double max)
	{
		// Adjusts by mods first, using factor 1.4, then maps 0..10 piecewise-linearly onto
		// min..mid..max. For example, 7.5 with min 0, mid 10, max 20 gives 15.
		val = ApplyModsToDifficulty(val, 1.4, (fenvivik_common.Mods)this.ActiveMods);
		if (val > 5.0)
		{
			return mid + (max - mid) * (val - 5.0) / 5.0;
		}
		if (val < 5.0)
		{
			return mid - (mid - min) * (5.0 - val) / 5.0;
		}
		return mid;
	}

	public virtual void Dispose()
	{
		// Only managers built with a renderer were added to Instances, so only they are removed
		// here. Other instances skip the list.
		if (this.Renderer != null)
		{
			this.Renderer.Dispose();
			// Instances is shared static state, so adding and removing happen under the same lock.
			lock (HitObjectManager.Instances)
			{
				HitObjectManager.Instances.Remove(this);
			}
		}
		this.rcn();
		this.Storyboard?.Dispose();
		this.hitSoundImageName2sample?.Clear();
		// Nulling HitObjects means GetHitObjects throws after disposal.
		this.HitObjects = null;
	}

	internal abstract HitObjectFactory CreatePlayfield();

	internal static readonly int CircleSize = 95;

	internal static readonly int SliderRadius = 78;

	internal static readonly int FadeInDuration = 400;

	internal static readonly int ApproachTime = 240;

	internal static readonly int StackOffset = 32;

	internal static readonly int MaxCursorAlpha = 128;

	internal static readonly int FadeOutTime = 800;

	internal static readonly int HalfWidth = 120;

	internal static readonly int ShortPreempt = 600;

	internal static readonly int LongPreempt = 500;

	internal int CellX;

	internal int CellY;

	internal List<Color> ComboColours = new List<Color>();

	internal static Matrix TransformMatrix;

	internal fenvivik.GameplayElements.Beatmaps.Beatmap Beatmap;

	internal fenvivik.Helpers.Obfuscated<fenvivik_common.Mods> ActiveMods;

	internal float ScaleMin;

	internal float ScaleMax;

	internal List<int> ComboNumbers;

	internal bool IsPlayable;

	public int Index;

	internal int StackHeight;

	internal int CircleRadius;

	internal int SliderSpeedScale;

	internal Overlay Storyboard;

	internal List<HitObject2> HitObjects = new List<HitObject2>();

	protected internal HitObjectFactory CurrentPlayfield;

	internal int PlayerIndex;

	internal SpriteManager2 Renderer;

	internal HitObject2 HitObjectCursor;

	private Dictionary<string, string> hitSoundImageName2sample;

	internal ManiaStage Scoring;

	private HitObjectManager.ObjectEventHandler handleDoubleClicks;

	private HitObject2 lastSlider;

	internal List<HitObject2> ActiveObjects = new List<HitObject2>();

	internal List<HitObject2> ExpiredObjects = new List<HitObject2>();

	private List<AnimatedSprite2> animatedSprites = new List<AnimatedSprite2>();

	internal static List<HitObjectManager> Instances = new List<HitObjectManager>();

	internal HitObjectManager(bool createRenderer)
	{
		if (createRenderer)
		{
			this.Renderer = new SpriteManager2(__n9c6249a0aaa8a47c1f28407d())
			{
				IsInteractive = false
			};
			this.Renderer.Reset();
			lock (HitObjectManager.Instances)
			{
				HitObjectManager.Instances.Add(this);
			}
		}
		// The renderer is marked busy everywhere except in edit mode.
		if (this.Renderer != null && fenvivik.GameBase.Mode != fenvivik.FenvivikModes.Edit)
		{
			this.Renderer.IsBusy = true;
		}
	}
}
internal abstract class TimedHitObject : HitObject2
{
	protected TimedHitObject(HitObjectManager hostManager) : base(hostManager)
	{
	}
}
internal sealed class HitObjectTiming
{
	internal HitObjectTiming(HitObject2 ho1, float bpmMultiplier)
	{
		this.HitObject = ho1;
		// The scale factor is inversely proportional to bpmMultiplier. For example, a multiplier
		// of 2 gives 20.5, so dynamicX is 20.5 times the object's X.
		float num = 41f / bpmMultiplier;
		this.baseTimeSpan = 16f;
		this.dynamicX = ho1.Position.X * num;
	}

	internal double Speed = 1.0;

	private float baseTimeSpan;

	internal HitObject2 HitObject;

	internal float StartX;

	internal float EndX;

	private float dynamicX;

	private readonly double timeHack = 12.5;

	internal static readonly double SpeedFactor = 0.2;

	internal int Start => this.HitObject.StartTime;

	/// <summary>
	/// Strain from the scaled distance to the previous object over the real time between them
	/// (never under baseTimeSpan), on top of the previous strain decayed by SpeedFactor per second.
	/// </summary>
	internal void CalculateStrain(HitObjectTiming previous, double timeRate)
	{
		double delta = Math.Max(this.baseTimeSpan, (this.Start - previous.Start) / timeRate);
		this.StartX = previous.dynamicX;
		this.EndX = this.dynamicX;
		this.Speed = previous.Speed * Math.Pow(HitObjectTiming.SpeedFactor, delta / 1000.0) + (Math.Abs(this.EndX - this.StartX) + this.timeHack) * 10.0 / delta;
	}
}
internal struct HitSoundInfo
{
	public fenvivik.GameplayElements.HitObjects.HitObjectSoundType SoundType;

	public HitObjectItem SampleSet;

	public HitObjectItem AdditionSet;

	public CustomSet Sample;

	public int Volume;

	public HitSoundInfo(fenvivik.GameplayElements.HitObjects.HitObjectSoundType sampleType, HitObjectItem sampleSet, CustomSet customSampleIndex, int customVolumeOverride, HitObjectItem sampleAddition = HitObjectItem.None)
	{
		this.SoundType = sampleType;
		this.SampleSet = sampleSet;
		this.AdditionSet = sampleAddition;
		this.Sample = customSampleIndex;
		this.Volume = customVolumeOverride;
	}

	public override string ToString()
	{
		return string.Format(StringTable.Lookup(1402555124), new object[]
		{
			this.SoundType,
			this.SampleSet,
			this.AdditionSet,
			this.Sample,
			this.Volume
		});
	}
}
