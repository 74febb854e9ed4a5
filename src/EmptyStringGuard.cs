/*
 * Turns a beatmap's difficulty settings and mods into hit windows, pre-empt, circle radius and
 * slider point distance, and judges presses and releases against the objects. It loads
 * [HitObjects] lines into objects through the mode-specific factory that CreatePlayfield returns;
 * SetSourceBeatmap or SetBeatmap must run first, because loading reads Beatmap and uses that
 * factory. For the editor it loads objects, skin or file combo colours and bookmarks, and
 * recomputes combo numbers, stacking and indices after edits. It rebuilds a storyboard from
 * [Events] lines and writes the whole file back through a temporary copy. HitObjectTiming chains
 * strain from object to object, and HitSoundInfo carries one object's parsed sample settings.
 */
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
using System.IO;
using fenvivik_common.Helpers;
using fenvivik.GameplayElements.HitObjects;
/// <summary>
/// An action record whose constructor accepts nothing but an empty message and whose effect is
/// always recorded under the Passing key.
/// </summary>
internal sealed class EmptyStringGuard : ActionRecord
{
	/// <summary>
	/// A non-empty message raises ArgumentException, whose text is a looked-up prefix followed by
	/// that message, so the only way to get an instance is to pass an empty string; a null message
	/// fails on Length before the check.
	/// </summary>
	public EmptyStringGuard(string ErrMsg)
	{
		if (ErrMsg.Length > 0)
		{
			throw new ArgumentException(StringTable.Lookup(1402515474) + ErrMsg);
		}
	}

	internal override EventKey GetSnapshot() => EventKey.Passing;

	/// <summary>
	/// The sprite argument is ignored; the effect is added for the item under the same key
	/// GetSnapshot returns.
	/// </summary>
	internal override void Apply(TimelineItem item, RangeEffect effect, Sprite sprite) => AddEffect(item, effect, GetSnapshot());
}
internal abstract partial class HitObjectManager : fenvivik.GameplayElements.HitObjectManagerBase, IDisposable
{
	internal delegate void ObjectEventHandler(HitResult result, string message, HitObject2 hitObject);

	public override fenvivik.GameplayElements.Beatmaps.BeatmapBase GetBeatmap()
	{
		return this.Beatmap;
	}

	/// <summary>
	/// Builds a new list from each object's Clone() result cast to the base type, so callers never
	/// receive the manager's own HitObjects list.
	/// </summary>
	public override System.Collections.Generic.List<fenvivik.GameplayElements.HitObjects.HitObjectBase> GetHitObjects()
	{
		System.Collections.Generic.List<fenvivik.GameplayElements.HitObjects.HitObjectBase> list = new System.Collections.Generic.List<fenvivik.GameplayElements.HitObjects.HitObjectBase>();
		foreach (HitObject2 current in this.HitObjects)
		{
			list.Add((fenvivik.GameplayElements.HitObjects.HitObjectBase)current.Clone());
		}
		return list;
	}

	/// <summary>
	/// Example: point distance 100, tick rate 1 and a returned value of 500 give 100 × 1 × (1000 /
	/// 500) = 200; a value of 0 or less falls back to distance × tick rate without the time factor.
	/// </summary>
	public override double SliderVelocityAt(int time)
	{
		double localBeatLengthAt = this.Beatmap.GetSliderVelocityAt((double)time, true);
		if (localBeatLengthAt > 0.0)
		{
			return HitObjectManager.SliderScoringPointDistance * (double)this.Beatmap.DifficultySliderTickRate * (1000.0 / localBeatLengthAt);
		}
		return HitObjectManager.SliderScoringPointDistance * (double)this.Beatmap.DifficultySliderTickRate;
	}

	/// <summary>
	/// Maps 0..10 onto -1..1 around 5 after applying mods with a HardRock factor of 1.3; 8 gives
	/// 0.6, and with HardRock 8 × 1.3 = 10.4 is capped at 10, giving 1.0.
	/// </summary>
	public override double AdjustDifficulty(double d)
	{
		return (ApplyModsToDifficulty(d, 1.3, (fenvivik_common.Mods)this.ActiveMods) - 5.0) / 5.0;
	}

	/// <summary>
	/// Piecewise linear around the midpoint, with a HardRock factor of 1.4 applied first; min is
	/// reached at 0 and max at 10. Example for the 300 window (80, 50, 20) at 7: 50 + (20 − 50) × 2
	/// / 5 = 38.
	/// </summary>
	public override double MapDifficultyRange(double val, double min, double mid, double max)
	{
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

	/// <summary>
	/// Only managers built with a renderer were added to Instances, so removal is tied to the
	/// renderer and uses the same lock as the constructor. HitObjects is set to null at the end, so
	/// no member that walks it can be called afterwards.
	/// </summary>
	public virtual void Dispose()
	{
		if (this.Renderer != null)
		{
			this.Renderer.Dispose();
			lock (HitObjectManager.Instances)
			{
				HitObjectManager.Instances.Remove(this);
			}
		}
		this.DisposeObjects();
		this.Storyboard?.Dispose();
		this.hitSoundImageName2sample?.Clear();
		this.HitObjects = null;
	}

	/// <summary>
	/// Returns the mode's object factory. SetSourceBeatmap assigns it to CurrentPlayfield, and
	/// LoadSection creates it if it is still missing.
	/// </summary>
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

	/// <summary>
	/// Replaced by the skin's colours in SetBeatmap and then by the file's Combo lines in Load;
	/// UpdateCombos picks from it modulo its count, and Save writes it back.
	/// </summary>
	internal List<Color> ComboColours = new List<Color>();

	internal static Matrix TransformMatrix;

	internal fenvivik.GameplayElements.Beatmaps.Beatmap Beatmap;

	/// <summary>
	/// The mods given to SetSourceBeatmap; AdjustDifficulty, MapDifficultyRange and UpdateVariables
	/// read these rather than the global mod state.
	/// </summary>
	internal fenvivik.Helpers.Obfuscated<fenvivik_common.Mods> ActiveMods;

	/// <summary>
	/// SetupSliders sets both bounds to SpriteRatio.
	/// </summary>
	internal float ScaleMin;

	internal float ScaleMax;

	/// <summary>
	/// Load fills it with the times from the [Editor] Bookmarks line, and Save writes it back as
	/// that line.
	/// </summary>
	internal List<int> ComboNumbers;

	internal bool IsPlayable;

	public int Index;

	/// <summary>
	/// The longest run of stacked objects found by UpdateStacking; 0 when there are no objects.
	/// </summary>
	internal int StackHeight;

	/// <summary>
	/// SetupSliders sets it from HitObjectRadius with the fraction dropped.
	/// </summary>
	internal int CircleRadius;

	internal int SliderSpeedScale;

	internal Overlay Storyboard;

	internal List<HitObject2> HitObjects = new List<HitObject2>();

	protected internal HitObjectFactory CurrentPlayfield;

	internal int PlayerIndex;

	/// <summary>
	/// Present only when the constructor was asked to create one; membership in Instances follows
	/// from it.
	/// </summary>
	internal SpriteManager2 Renderer;

	internal HitObject2 HitObjectCursor;

	private Dictionary<string, string> hitSoundImageName2sample;

	internal ManiaStage Scoring;

	private HitObjectManager.ObjectEventHandler handleDoubleClicks;

	private HitObject2 lastSlider;

	/// <summary>
	/// These two lists and the animated sprites are only cleared here, in DisposeObjects.
	/// </summary>
	internal List<HitObject2> ActiveObjects = new List<HitObject2>();

	internal List<HitObject2> ExpiredObjects = new List<HitObject2>();

	private List<AnimatedSprite2> animatedSprites = new List<AnimatedSprite2>();

	/// <summary>
	/// Shared by all managers; adds and removes lock on the list itself.
	/// </summary>
	internal static List<HitObjectManager> Instances = new List<HitObjectManager>();

	/// <summary>
	/// IsManiaBeatmap checks the globally current beatmap, not one set later through SetBeatmap.
	/// Outside Edit mode a created renderer starts marked busy.
	/// </summary>
	internal HitObjectManager(bool createRenderer)
	{
		if (createRenderer)
		{
			this.Renderer = new SpriteManager2(IsManiaBeatmap())
			{
				IsInteractive = false
			};
			this.Renderer.Reset();
			lock (HitObjectManager.Instances)
			{
				HitObjectManager.Instances.Add(this);
			}
		}
		if (this.Renderer != null && fenvivik.GameBase.Mode != fenvivik.FenvivikModes.Edit)
		{
			this.Renderer.IsBusy = true;
		}
	}

	/// <summary>
	/// One [TimingPoints] line: time,beatLength[,meter,sampleSet,customSet,volume,timingChange,effects].
	/// Returns null for a line that does not parse.
	/// </summary>
	internal static TimingPoint ParseTimingPoint(string line, int offset, int defaultVolume, HitObjectItem defaultSampleSet)
	{
		// Fewer than two fields returns null without parsing.
		string[] split = line.Split(',');
		if (split.Length < 2)
			return null;
		// Only FormatException is turned into null; any other exception from parsing reaches the
		// caller. Example: "1000.5,500" with offset 20 gives time 1020.5, beat length 500,
		// SimpleQuadruple, the default sample set and volume, CustomSet.Default, a timing change
		// and no effects.
		try
		{
			double time = double.Parse(split[0].Trim(), fenvivik.GameBase.NumberFormat) + offset;
			double beatLength = double.Parse(split[1].Trim(), fenvivik.GameBase.NumberFormat);
			// A meter field whose first character is '0' is treated like a missing one and gives
			// SimpleQuadruple.
			TimeSignature meter = split.Length > 2 && split[2][0] != '0' ? (TimeSignature)int.Parse(split[2]) : TimeSignature.SimpleQuadruple;
			HitObjectItem sampleSet = split.Length > 3 ? (HitObjectItem)int.Parse(split[3]) : defaultSampleSet;
			CustomSet customSet = split.Length > 4 ? (CustomSet)int.Parse(split[4]) : CustomSet.Default;
			int volume = split.Length > 5 ? int.Parse(split[5]) : defaultVolume;
			// Only a field beginning with '1' counts as a timing change; a missing field counts as
			// one.
			bool timingChange = split.Length > 6 ? split[6][0] == '1' : true;
			ModFlags effects = split.Length > 7 ? (ModFlags)int.Parse(split[7]) : ModFlags.None;
			return new TimingPoint(time, beatLength, meter, sampleSet, customSet, volume, timingChange, effects);
		}
		catch (FormatException)
		{
			return null;
		}
	}

	/// <summary>
	/// A 0..10 difficulty value under the current mods: Easy halves it, HardRock multiplies it
	/// by the factor, capped at 10.
	/// </summary>
	internal static double ApplyModsToDifficulty(double value, double hardRockFactor)
	{
		// This overload reads the global ModState.CurrentMods, not a manager's ActiveMods.
		return ApplyModsToDifficulty(value, hardRockFactor, (Mods)ModState.CurrentMods);
	}

	internal static double ApplyModsToDifficulty(double value, double hardRockFactor, Mods mods)
	{
		// Easy is applied before HardRock, so with both and a factor of 1.4, 8 becomes 4 and then
		// 5.6. The Max only matters for negative input.
		if (ModState.HasMod(mods, Mods.Easy))
			value = Math.Max(0, value / 2);
		if (ModState.HasMod(mods, Mods.HardRock))
			value = Math.Min(10, value * hardRockFactor);
		return value;
	}

	/// <summary>
	/// A cast, so the value is truncated toward zero: 2.7 gives 2 and −2.7 gives −2.
	/// </summary>
	internal static int Round(double value) => (int)value;

	// Gameplay: hit windows and timings from the difficulty, judging presses and the per-frame step.
	internal int HitWindow300 = 50, HitWindow100 = 100, HitWindow50 = 150, PreEmpt = 1200;
	/// <summary>
	/// These defaults stay in use until UpdateVariables runs with a beatmap set.
	/// </summary>
	internal float HitObjectRadius = 32f, SpriteRatio = 1f;
	internal double SpinnerRotationRatio = 3;
	internal bool ReversedDepth;
	/// <summary>
	/// Static, so UpdateVariables on any manager changes it for every manager and for
	/// SliderVelocityAt.
	/// </summary>
	internal static double SliderScoringPointDistance = 100;

	/// <summary>
	/// Twice the 50 window; the default 150 gives 300.
	/// </summary>
	internal int FadeOutDuration() => HitWindow50 * 2;
	internal bool HasReversedDepth() => ReversedDepth;

	/// <summary>
	/// The second flag is passed as LoadSection's append argument, so true keeps the objects
	/// already in the list.
	/// </summary>
	internal void Initialize(bool loadObjects, bool loadSprites)
	{
		if (loadObjects)
			LoadSection(BeatmapSection.HitObjects, loadSprites);
		UpdateVariables();
	}

	/// <summary>
	/// Windows shrink and pre-empt shortens with Overall Difficulty and Approach Rate; the radius follows Circle Size.
	/// </summary>
	internal void UpdateVariables()
	{
		// Without a beatmap every value keeps its current setting. Example at OD 5 and AR 5:
		// windows 50/100/150 and pre-empt 1200; AR 10 gives 450.
		if (Beatmap == null)
			return;
		HitWindow300 = (int)MapDifficultyRange(Beatmap.DifficultyOverall, 80, 50, 20);
		HitWindow100 = (int)MapDifficultyRange(Beatmap.DifficultyOverall, 140, 100, 60);
		HitWindow50 = (int)MapDifficultyRange(Beatmap.DifficultyOverall, 200, 150, 100);
		PreEmpt = (int)MapDifficultyRange(Beatmap.DifficultyApproachRate, 1800, 1200, 450);
		SpinnerRotationRatio = MapDifficultyRange(Beatmap.DifficultyOverall, 3, 5, 7.5);
		// Circle size goes through the 1.3 HardRock factor here, while OD and AR get 1.4 inside
		// MapDifficultyRange.
		float size = (float)ApplyModsToDifficulty(Beatmap.DifficultyCircleSize, 1.3, (Mods)ActiveMods);
		// Size 5 gives radius 32 and ratio 0.5; size 4 gives 64 × (1 + 0.14) / 2 = 36.48 and ratio
		// 0.57.
		HitObjectRadius = 64f * (1f - 0.7f * (size - 5f) / 5f) / 2f;
		SpriteRatio = HitObjectRadius / 64f;
		// Example: slider multiplier 1.4 and tick rate 2 give 100 × 1.4 / 2 = 70.
		SliderScoringPointDistance = 100 * Beatmap.DifficultySliderMultiplier / Beatmap.DifficultySliderTickRate;
	}

	/// <summary>
	/// A press at a position judges the earliest unjudged object under it.
	/// </summary>
	internal HitResult HitAt(Microsoft.Xna.Framework.Vector2 position, ObjectEventHandler judged)
	{
		// Objects are tried in list order, which is time order after loading or sorting, so the
		// earliest unjudged object under the cursor wins, and the first non-None result ends the
		// search.
		foreach (HitObject2 h in HitObjects)
		{
			if (h.IsJudged || !h.IsInside())
				continue;
			HitResult result = h.CheckHit(position);
			if (result != HitResult.None)
			{
				judged?.Invoke(result, null, h);
				return result;
			}
		}
		return HitResult.None;
	}

	/// <summary>
	/// A press in a column (mania lane, or the single taiko lane 0) judges that column's earliest unjudged object in its window.
	/// </summary>
	internal HitResult HitColumn(int column, ObjectEventHandler judged)
	{
		// Objects starting more than the 50 window after now are passed over. The first remaining
		// candidate in the column is judged and its result, even None, is returned, so a press
		// never reaches a later object. Example: with a window of 150 and a note at 2000, a press
		// at 1800 skips it and one at 1900 judges it.
		int now = TimingHelper.CurrentTime;
		foreach (HitObject2 h in HitObjects)
		{
			if (h.IsJudged || h.ColumnIndex != column || now < h.StartTime - HitWindow50)
				continue;
			HoldNote hold = h as HoldNote;
			// A hold already held down cannot be pressed again; only its release in ReleaseColumn
			// ends it.
			if (hold != null && hold.IsLocked)
				continue;
			HitResult result = hold != null ? hold.Press(now) : h.Judge(h.JudgeAt(now));
			if (result != HitResult.None)
				judged?.Invoke(result, null, h);
			return result;
		}
		return HitResult.None;
	}

	/// <summary>
	/// Letting go of a column ends the hold held in it.
	/// </summary>
	internal HitResult ReleaseColumn(int column, ObjectEventHandler judged)
	{
		// Ends the first held (locked) hold in that column at the current time.
		foreach (HitObject2 h in HitObjects)
		{
			HoldNote hold = h as HoldNote;
			if (hold == null || !hold.IsLocked || hold.ColumnIndex != column)
				continue;
			HitResult result = hold.Release(TimingHelper.CurrentTime);
			if (result != HitResult.None)
				judged?.Invoke(result, null, h);
			return result;
		}
		return HitResult.None;
	}

	/// <summary>
	/// Puts a parsed object among the ones played.
	/// </summary>
	internal virtual void AddHitObject(HitObject2 h)
	{
		// Appends without sorting; LoadSection sorts and indexes once every line is read.
		HitObjects.Add(h);
	}

	/// <summary>
	/// Runs each object's frame step and reports those it judged (misses, ends of holds and spins).
	/// </summary>
	internal void UpdateHitObjects(ObjectEventHandler judged)
	{
		// Only objects still unjudged are stepped. One that becomes judged during its step is
		// reported with its HitWindow value as the result.
		foreach (HitObject2 h in HitObjects)
		{
			if (h.IsJudged)
				continue;
			h.Process();
			if (h.IsJudged)
				judged?.Invoke(h.HitWindow, null, h);
		}
	}

	/// <summary>
	/// Any unjudged object means not finished; otherwise play ends 1000 ms after the latest end
	/// time. With the last end at 60000, this is true once the time passes 61000, and an empty list
	/// is finished after 1000.
	/// </summary>
	internal bool IsFinished()
	{
		int lastEnd = 0;
		foreach (HitObject2 h in HitObjects)
		{
			if (!h.IsJudged)
				return false;
			lastEnd = Math.Max(lastEnd, h.EndTime);
		}
		return TimingHelper.CurrentTime > lastEnd + 1000;
	}

	/// <summary>
	/// The beatmap and mods objects are built for, and the factory of this manager's mode.
	/// </summary>
	internal void SetSourceBeatmap(fenvivik.GameplayElements.Beatmaps.Beatmap beatmap, Mods mods)
	{
		// Creates a new factory on every call, so this must come before LoadSection uses
		// CurrentPlayfield.
		Beatmap = beatmap;
		ActiveMods = (fenvivik.Helpers.Obfuscated<Mods>)mods;
		CurrentPlayfield = CreatePlayfield();
	}

	/// <summary>
	/// As SetSourceBeatmap, reading the file first when only its database entry is known.
	/// </summary>
	internal void SetBeatmap(fenvivik.GameplayElements.Beatmaps.Beatmap beatmap, Mods mods)
	{
		// The file is read only if the beatmap has not been parsed yet; SetupSliders then derives
		// the difficulty values from it.
		if (!beatmap.isParsed)
			beatmap.LoadFromFile();
		SetSourceBeatmap(beatmap, mods);
		SetupSliders(false, false);
		// The skin's combo colours; its unset slots are transparent black.
		ComboColours = SkinResources.ComboColors.Where(c => c.A > 0).ToList();
	}

	/// <summary>
	/// Recomputes what the active mods change (windows, pre-empt, radius, object scale); optionally
	/// resets the objects already built and puts them back in time order.
	/// </summary>
	internal void SetupSliders(bool resetObjects, bool sortObjects)
	{
		// UpdateVariables must run before SpriteRatio and HitObjectRadius are copied into the
		// scale bounds and the radius.
		UpdateVariables();
		ScaleMin = ScaleMax = SpriteRatio;
		CircleRadius = (int)HitObjectRadius;
		if (resetObjects)
			RevertToOriginalState();
		if (sortObjects)
			HitObjects.Sort();
	}

	/// <summary>
	/// Keeps the caller's list itself, so later changes on either side are shared.
	/// </summary>
	internal void SetHitObjects(List<HitObject2> hitObjects)
	{
		HitObjects = hitObjects;
	}

	internal void RevertToOriginalState()
	{
		foreach (HitObject2 h in HitObjects)
			h.ResetState();
	}

	/// <summary>
	/// Builds the objects of the [HitObjects] lines through the mode's factory, in time order. A line
	/// that does not parse is skipped with a warning. Without append the current objects go first.
	/// </summary>
	internal void LoadSection(BeatmapSection section, bool append)
	{
		// A bit test, so a section value that combines flags still loads objects when the
		// HitObjects bit is set.
		if ((section & BeatmapSection.HitObjects) == 0)
			return;
		if (!append)
			HitObjects.Clear();
		if (CurrentPlayfield == null)
			CurrentPlayfield = CreatePlayfield();
		using (Stream stream = Beatmap.OpenMainStream())
		{
			if (stream == null)
				return;
			StreamReader reader = new StreamReader(stream);
			BeatmapSection current = BeatmapSection.Unknown;
			string line;
			int lineIndex = 0;
			while ((line = reader.ReadLine()) != null)
			{
				lineIndex++;
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith(@"//"))
					continue;
				// A header line switches the current section; an unrecognised name sets Unknown,
				// so its lines are ignored.
				if (line[0] == '[')
				{
					if (!Enum.TryParse(line.Trim('[', ']'), out current))
						current = BeatmapSection.Unknown;
					continue;
				}
				if (current != BeatmapSection.HitObjects)
					continue;
				// A malformed object line is logged with its line number and skipped; other
				// exception types still end the load.
				try
				{
					HitObject2 h = ParseHitObject(line.Split(','));
					// ParseHitObject returns null when no known type bit is set; such lines are
					// dropped without a log entry.
					if (h != null)
						AddHitObject(h);
				}
				catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
				{
					Logger.Log(@"Beatmap load threw warning (" + Beatmap.fileName + @") at line " + lineIndex + StringTable.Lookup(1402489414) + e.Message, LoggingTarget.Runtime, LogLevel.Error);
				}
			}
		}
		// Sorting and then numbering gives each object an Index equal to its place in time order.
		HitObjects.Sort();
		for (int i = 0; i < HitObjects.Count; i++)
			HitObjects[i].Index = i;
		// Objects with sprites (a manager with a renderer) take their combo numbers and colours.
		if (Renderer != null && Beatmap.GetPlayMode() == PlayModes.Fenvivik)
			UpdateCombos(false);
	}

	/// <summary>
	/// x,y,time,type,sound then by kind: circle [samples]; slider curve,repeats,length[,edge sounds,edge sets,samples];
	/// spinner end[,samples]; hold end:samples.
	/// </summary>
	private HitObject2 ParseHitObject(string[] split)
	{
		// Example: "256,192,1000,1,0" gives a circle at (256,192) at 1000 plus the editor offset,
		// with no new combo and default samples, because no sample field means parts is null.
		Vector2 position = new Vector2(float.Parse(split[0], fenvivik.GameBase.NumberFormat), float.Parse(split[1], fenvivik.GameBase.NumberFormat));
		int time = (int)double.Parse(split[2], fenvivik.GameBase.NumberFormat) + Beatmap.editorTimeOffset;
		HitObjectType type = (HitObjectType)int.Parse(split[3]);
		HitObjectSoundType sound = (HitObjectSoundType)int.Parse(split[4]);
		bool newCombo = (type & HitObjectType.NewCombo) > 0;
		// The colour-skip bits are shifted down by 4 into a plain count.
		int comboOffset = (int)(type & HitObjectType.ColourHax) >> 4;
		string file;
		HitSoundInfo s;
		// The kind bits are checked in the order circle, slider, spinner, hold, so a value with
		// several of them set takes the first match.
		if ((type & HitObjectType.Normal) > 0)
		{
			s = ParseSamples(split.Length > 5 ? split[5].Split(':') : null, 0, sound, out file);
			return CurrentPlayfield.CreateCircle(position, time, newCombo, sound, comboOffset, s.SampleSet, s.AdditionSet, s.Sample, s.Volume, file);
		}
		if ((type & HitObjectType.Slider) > 0)
		{
			string[] curve = split[5].Split('|');
			// Any letter other than C, L or P gives a Bezier curve.
			CurveType curveType = curve[0] == @"C" ? CurveType.Catmull : curve[0] == @"L" ? CurveType.Linear : curve[0] == @"P" ? CurveType.PerfectCurve : CurveType.Bezier;
			// The head position is always the first control point; the "x:y" pairs after the
			// letter follow it.
			List<Vector2> points = new List<Vector2> { position };
			for (int i = 1; i < curve.Length; i++)
			{
				string[] xy = curve[i].Split(':');
				points.Add(new Vector2(float.Parse(xy[0], fenvivik.GameBase.NumberFormat), float.Parse(xy[1], fenvivik.GameBase.NumberFormat)));
			}
			// A repeat count below 1 is raised to 1.
			int repeats = Math.Max(1, int.Parse(split[6]));
			double length = split.Length > 7 ? double.Parse(split[7], fenvivik.GameBase.NumberFormat) : 0;
			List<HitObjectSoundType> sounds = null;
			List<HitObjectItem> sampleSets = null, additionSets = null;
			if (split.Length > 8)
			{
				sounds = new List<HitObjectSoundType>();
				foreach (string edge in split[8].Split('|'))
					sounds.Add((HitObjectSoundType)int.Parse(edge));
			}
			if (split.Length > 9)
			{
				sampleSets = new List<HitObjectItem>();
				additionSets = new List<HitObjectItem>();
				foreach (string edge in split[9].Split('|'))
				{
					// Each edge is "sampleSet:additionSet"; a missing addition becomes None.
					string[] sets = edge.Split(':');
					sampleSets.Add((HitObjectItem)int.Parse(sets[0]));
					additionSets.Add(sets.Length > 1 ? (HitObjectItem)int.Parse(sets[1]) : HitObjectItem.None);
				}
			}
			s = ParseSamples(split.Length > 10 ? split[10].Split(':') : null, 0, sound, out file);
			return CurrentPlayfield.CreateSlider(position, time, newCombo, sound, curveType, repeats, length, points, sounds, comboOffset, s.SampleSet, s.AdditionSet, sampleSets, additionSets, s.Sample, s.Volume, file);
		}
		if ((type & HitObjectType.Spinner) > 0)
		{
			s = ParseSamples(split.Length > 6 ? split[6].Split(':') : null, 0, sound, out file);
			// The spinner's end time also gets the editor offset, so start and end stay on the
			// same scale.
			return CurrentPlayfield.CreateSpinner(time, int.Parse(split[5]) + Beatmap.editorTimeOffset, sound, s.SampleSet, s.AdditionSet, s.Sample, s.Volume, file);
		}
		if ((type & HitObjectType.Hold) > 0)
		{
			string[] parts = split[5].Split(':');
			// The hold's field is "end:sampleSet:additionSet:custom:volume:file", so samples start
			// at index 1. Example: "2500:0:0:0:0:" gives end 2500 and no file, because the last
			// part is empty.
			s = ParseSamples(parts, 1, sound, out file);
			return CurrentPlayfield.CreateNewComboCircle(position, time, int.Parse(parts[0]) + Beatmap.editorTimeOffset, newCombo, sound, comboOffset, s.SampleSet, s.AdditionSet, s.Sample, s.Volume, file);
		}
		return null;
	}

	/// <summary>
	/// sampleSet:additionSet:customIndex:volume:file from the given index on; missing parts keep the defaults.
	/// </summary>
	private static HitSoundInfo ParseSamples(string[] parts, int index, HitObjectSoundType sound, out string file)
	{
		// n counts the parts after the start index, and each value is used only if present.
		// Example: "1:2:0:70:a.wav" from index 0 gives sample set 1, addition 2, custom 0, volume
		// 70 and file "a.wav"; a missing volume is 0.
		int n = parts == null ? 0 : parts.Length - index;
		file = n > 4 && parts[index + 4].Length > 0 ? parts[index + 4] : null;
		// The constructor takes the addition set last, after the custom index and volume.
		return new HitSoundInfo(sound, n > 0 ? (HitObjectItem)int.Parse(parts[index]) : HitObjectItem.None, n > 2 ? (CustomSet)int.Parse(parts[index + 2]) : CustomSet.Default,
			n > 3 ? int.Parse(parts[index + 3]) : 0, n > 1 ? (HitObjectItem)int.Parse(parts[index + 1]) : HitObjectItem.None);
	}
}

// Editor side: the objects, bookmarks and .osu file of the beatmap being edited.
internal abstract partial class HitObjectManager
{
	/// <summary>
	/// Load attaches this manager and aligns it to the playhead.
	/// </summary>
	internal HitSoundTracker InteractiveSoundHandler = new HitSoundTracker();

	/// <summary>
	/// Plays the custom sample of each object the playhead passes while the song plays; edits suspend it until readjusted.
	/// </summary>
	internal sealed class HitSoundTracker
	{
		internal bool Suspended;
		/// <summary>
		/// The first object not yet sounded.
		/// </summary>
		internal int NextIndex;
		internal HitObjectManager Manager;

		internal void SuspendSounding() => Suspended = true;

		internal void ReadjustHitObjectSounding()
		{
			int now = TimingHelper.CurrentTime;
			// Example: with starts 1000, 2000 and 3000 and the playhead at 1500, sounding resumes
			// at index 1. When none lie ahead, FindIndex gives −1, which becomes Count, and
			// nothing more plays.
			NextIndex = Manager == null ? 0 : Manager.HitObjects.FindIndex(h => h.StartTime >= now);
			if (NextIndex < 0)
				NextIndex = Manager.HitObjects.Count;
			Suspended = false;
		}

		internal void Update()
		{
			if (Suspended || Manager == null || !TimingHelper.IsPlaying())
				return;
			int now = TimingHelper.CurrentTime;
			// Plays every object whose start has passed since the last call, in list order. A seek
			// backward is not noticed until ReadjustHitObjectSounding runs again.
			for (; NextIndex < Manager.HitObjects.Count && Manager.HitObjects[NextIndex].StartTime <= now; NextIndex++)
			{
				HitObject2 h = Manager.HitObjects[NextIndex];
				if (!string.IsNullOrEmpty(h.SampleName))
					TimingHelper.PlaySample(Manager.Beatmap, h.SampleName, Manager.Beatmap.defaultVolume / 100f, false);
			}
		}
	}

	/// <summary>
	/// With no current beatmap the comparison is with null, which gives false.
	/// </summary>
	private static bool IsManiaBeatmap() => BeatmapManager.GetCurrent()?.GetPlayMode() == PlayModes.FenvivikMania;

	/// <summary>
	/// Draws the objects and sounds those the playhead passed.
	/// </summary>
	internal void DrawObjects()
	{
		InteractiveSoundHandler.Update();
		Renderer?.Draw();
	}

	/// <summary>
	/// Frees the objects' sprites and the lists of live objects.
	/// </summary>
	internal void DisposeObjects()
	{
		// Objects are disposed but stay in HitObjects.
		foreach (HitObject2 h in HitObjects)
			h.Dispose();
		ActiveObjects.Clear();
		ExpiredObjects.Clear();
		animatedSprites.Clear();
	}

	/// <summary>
	/// Builds the beatmap's objects for editing and reads its bookmarks.
	/// </summary>
	internal void Load(fenvivik.GameplayElements.Beatmaps.Beatmap beatmap)
	{
		// SetBeatmap loads skin colours first, and they are cleared below in favour of the file's
		// Combo lines; a file without them leaves ComboColours empty, so UpdateCombos assigns
		// numbers only.
		Renderer?.Reset(false);
		SetBeatmap(beatmap, (Mods)ModState.CurrentMods);
		LoadSection(BeatmapSection.HitObjects, false);
		ComboNumbers = new List<int>();
		ComboColours.Clear();
		foreach (string line in ReadSections(beatmap)[BeatmapSection.Colours])
			if (line.StartsWith(@"Combo"))
			{
				// Example: "Combo1 : 255,128,0" keeps the text after ':' and gives (255,128,0); a
				// component outside 0..255 throws from byte.Parse.
				string[] c = line.Substring(line.IndexOf(':') + 1).Split(',');
				ComboColours.Add(new Color(byte.Parse(c[0].Trim()), byte.Parse(c[1].Trim()), byte.Parse(c[2].Trim())));
			}
		foreach (string line in ReadSections(beatmap)[BeatmapSection.Editor])
			if (line.StartsWith(@"Bookmarks:"))
				foreach (string time in line.Substring(10).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					ComboNumbers.Add(int.Parse(time.Trim()));
		foreach (HitObject2 h in HitObjects)
			Renderer?.Add(h.Decorations);
		// UpdateStacking also renumbers each object's Index, and the sound handler is aligned only
		// after the list is final.
		UpdateCombos(false);
		UpdateStacking();
		InteractiveSoundHandler.Manager = this;
		InteractiveSoundHandler.ReadjustHitObjectSounding();
	}

	internal void Add(HitObject2 h, bool refresh, bool sort)
	{
		// When sorting, the object goes before the first one that compares greater, so after any
		// equal ones; otherwise it is appended. Indices are renewed only if refresh runs
		// UpdateStacking.
		int i = sort ? HitObjects.FindIndex(o => o.CompareTo(h) > 0) : -1;
		HitObjects.Insert(i < 0 ? HitObjects.Count : i, h);
		Renderer?.Add(h.Decorations);
		if (refresh)
		{
			UpdateCombos(false);
			UpdateStacking();
		}
	}

	/// <summary>
	/// The object's sprites leave the renderer, but the object itself is not disposed.
	/// </summary>
	internal void Remove(HitObject2 h, bool refresh)
	{
		HitObjects.Remove(h);
		foreach (Sprite s in h.Decorations)
			Renderer?.Remove(s);
		if (refresh)
		{
			UpdateCombos(false);
			UpdateStacking();
		}
	}

	internal void Sort(bool reindex)
	{
		HitObjects.Sort();
		if (reindex)
			for (int i = 0; i < HitObjects.Count; i++)
				HitObjects[i].Index = i;
	}

	/// <summary>
	/// Numbers each combo from 1; a new combo (or a spinner) restarts it and moves the colour on by one plus the object's colour skip.
	/// </summary>
	internal void UpdateCombos(bool numbersOnly)
	{
		// The first object always opens combo 1 with colour 0. Example with four colours: A (new
		// combo), B, C (new combo, StackIndex 2), then a spinner D with StackIndex 0. A and B get
		// 1 and 2 with colour 0, C gets 1 with colour 3, and D gets 1 with colour 4, which wraps
		// to 0.
		int number = 0, colour = 0;
		foreach (HitObject2 h in HitObjects)
		{
			if (h.NewCombo || h is SpinnerObject || number == 0)
			{
				if (number > 0)
					colour += 1 + h.StackIndex;
				number = 0;
			}
			h.ComboNumber = ++number;
			if (numbersOnly || ComboColours.Count == 0)
				continue;
			var c = ComboColours[colour % ComboColours.Count];
			// Sliders and circles take the colour through SetColour; other objects get Colour set
			// directly.
			if (h is SliderObject)
				((SliderObject)h).SetColour(c);
			else if (h is HitCircle)
				((HitCircle)h).SetColour(c);
			else
				h.Colour = c;
		}
	}

	/// <summary>
	/// Moved objects take their new place as their base position; a slider whose head moved carries its path along,
	/// and every slider's path and head follow its (possibly rotated or scaled) points.
	/// </summary>
	internal void UpdatePositions()
	{
		foreach (HitObject2 h in HitObjects)
		{
			SliderObject slider = h as SliderObject;
			if (slider != null && slider.ControlPoints.Count > 0)
			{
				// The first control point still holds the old head position. Example: a head moved
				// from (100,100) to (120,90) gives delta (20,−10), which shifts every point.
				Vector2 delta = h.Position - slider.ControlPoints[0];
				for (int i = 0; i < slider.ControlPoints.Count; i++)
					slider.ControlPoints[i] += delta;
				slider.ComboInfo?.SetPosition(h.Position, true);
				slider.Recalculate(false);
			}
			// BasePosition is what UpdateStacking and FormatHitObject read, so it must be
			// refreshed before restacking.
			h.BasePosition = h.Position;
		}
		UpdateStacking();
	}

	/// <summary>
	/// Indexes the objects in time order and finds the tallest stack: objects on the same spot within the stack leniency's share of the pre-empt.
	/// </summary>
	internal void UpdateStacking()
	{
		// The window is pre-empt times the beatmap's sampleVolume, which Save writes as
		// StackLeniency, or 0.7 without a beatmap; 1200 × 0.7 = 840 ms. An object extends the run
		// when it starts within that window of the previous end and lies under 3 px from its end
		// position; spinners always break the run.
		int window = (int)(PreEmpt * (Beatmap != null ? Beatmap.sampleVolume : 0.7f)), height = 1;
		StackHeight = HitObjects.Count > 0 ? 1 : 0;
		for (int i = 0; i < HitObjects.Count; i++)
		{
			HitObjects[i].Index = i;
			if (i > 0 && !(HitObjects[i] is SpinnerObject) && HitObjects[i].StartTime - HitObjects[i - 1].EndTime <= window && Vector2.Distance(HitObjects[i].BasePosition, HitObjects[i - 1].EndPosition) < 3)
				StackHeight = Math.Max(StackHeight, ++height);
			else
				height = 1;
		}
	}

	/// <summary>
	/// Builds the storyboard from the [Events] lines: its sprites and animations with their commands, and the breaks.
	/// </summary>
	internal void LoadStoryboard()
	{
		// Lines not indented with a space or underscore declare something and reset item, so
		// commands after a break or sample line have no target and are dropped.
		Storyboard?.Dispose();
		Storyboard = new Overlay(this);
		TimelineItem item = null;
		System.Globalization.NumberFormatInfo nf = fenvivik.GameBase.NumberFormat;
		foreach (string line in ReadSections(Beatmap)[BeatmapSection.Events])
		{
			string[] v = line.Trim(' ', '_').Split(',');
			try
			{
				if (line[0] != ' ' && line[0] != '_')
				{
					item = null;
					if (v[0] == @"2" || v[0] == @"Break")
						Storyboard.Items.Add(new BreakPeriod(int.Parse(v[1]), int.Parse(v[2])));
					else if (v[0] == @"Sample" || v[0] == @"5")
						Storyboard.Add(new PlaybackPoint(TimingHelper.GetFileId(v[3].Trim('"')), v[3].Trim('"'), int.Parse(v[1]), (LayerType)Enum.Parse(typeof(LayerType), v[2]), v.Length > 4 ? int.Parse(v[4]) : 100));
					else if (v[0] == @"Sprite" || v[0] == @"4" || v[0] == @"Animation" || v[0] == @"6")
					{
						LayerType layer = (LayerType)Enum.Parse(typeof(LayerType), v[1]);
						Anchor origin = (Anchor)Enum.Parse(typeof(Anchor), v[2]);
						string file = Path.Combine(Beatmap.GetFolderPath(), v[3].Trim('"'));
						Vector2 position = new Vector2(float.Parse(v[4], nf), float.Parse(v[5], nf));
						// More than seven fields make an animation with frame count, frame delay
						// and loop type; otherwise the item is a plain sprite.
						item = v.Length > 7 ? (TimelineItem)new AnimatedSprite(file, position, origin, layer, int.Parse(v[6]), double.Parse(v[7], nf), false, v.Length > 8 && v[8] == @"LoopOnce" ? AnimationFrames.LoopOnce : AnimationFrames.LoopForever) : new TextureSprite(file, position, origin, layer);
						// Starts at int.MaxValue and is lowered to the earliest command start
						// below; a sprite with no commands keeps int.MaxValue.
						item.Time = int.MaxValue;
						Storyboard.Add(item);
					}
					continue;
				}
				// Only the L or T line itself is skipped; the indented lines under it are applied
				// to the same item as plain commands.
				if (item == null || v[0] == @"L" || v[0] == @"T")
					continue;
				EasingType easing = (EasingType)int.Parse(v[1]);
				// An empty end field means an instant change at the start time.
				int start = int.Parse(v[2]), end = v[3].Length > 0 ? int.Parse(v[3]) : start;
				// Indices past the last field reuse the last one, so "_S,0,0,500,2" is a constant
				// scale of 2 from 0 to 500.
				Func<int, float> f = i => float.Parse(v[Math.Min(i, v.Length - 1)], nf);
				Transformation t;
				switch (v[0])
				{
					case @"F": t = new Transformation(TransformType.Fade, f(4), f(5), start, end, easing); break;
					case @"S": t = new Transformation(TransformType.Scale, f(4), f(5), start, end, easing); break;
					case @"R": t = new Transformation(TransformType.Rotation, f(4), f(5), start, end, easing); break;
					case @"MX": t = new Transformation(TransformType.MovementX, f(4), f(5), start, end, easing); break;
					case @"MY": t = new Transformation(TransformType.MovementY, f(4), f(5), start, end, easing); break;
					// With only one pair of values the sprite stays put; a second pair moves it
					// there.
					case @"M": t = new Transformation(new Vector2(f(4), f(5)), v.Length > 7 ? new Vector2(f(6), f(7)) : new Vector2(f(4), f(5)), start, end, easing); break;
					case @"V": t = new Transformation(TransformType.VectorScale, new Vector2(f(4), f(5)), v.Length > 7 ? new Vector2(f(6), f(7)) : new Vector2(f(4), f(5)), start, end, easing); break;
					case @"C":
						Microsoft.Xna.Framework.Graphics.Color from = new Microsoft.Xna.Framework.Graphics.Color((byte)f(4), (byte)f(5), (byte)f(6));
						t = new Transformation(from, v.Length > 9 ? new Microsoft.Xna.Framework.Graphics.Color((byte)f(7), (byte)f(8), (byte)f(9)) : from, start, end) { Easing = easing };
						break;
					case @"P": t = new Transformation(v[4] == @"H" ? TransformType.ParameterFlipHorizontal : v[4] == @"V" ? TransformType.ParameterFlipVertical : TransformType.ParameterAdditive, 0, 0, start, end); break;
					// Unknown command letters are ignored without a log entry.
					default: continue;
				}
				item.Sprite.Transformations.Add(t);
				item.Time = Math.Min(item.Time, start);
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
			{
				Logger.Log(@"Storyboard line skipped: " + line, LoggingTarget.Runtime, LogLevel.Important);
			}
		}
		Storyboard.Markers.Sort();
	}

	/// <summary>
	/// The raw lines of each section of the beatmap's file, for what the editor keeps as it was.
	/// </summary>
	private static Dictionary<BeatmapSection, List<string>> ReadSections(fenvivik.GameplayElements.Beatmaps.Beatmap beatmap)
	{
		// Every section gets a list, so lookups never miss. Lines before the first header go to
		// Unknown, and blank lines are dropped.
		Dictionary<BeatmapSection, List<string>> sections = new Dictionary<BeatmapSection, List<string>>();
		foreach (BeatmapSection s in Enum.GetValues(typeof(BeatmapSection)))
			sections[s] = new List<string>();
		using (Stream stream = beatmap.OpenMainStream())
		{
			if (stream == null)
				return sections;
			StreamReader reader = new StreamReader(stream);
			BeatmapSection current = BeatmapSection.Unknown;
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				string trimmed = line.Trim();
				if (trimmed.StartsWith(@"[") && trimmed.EndsWith(@"]"))
				{
					if (!Enum.TryParse(trimmed.Trim('[', ']'), out current))
						current = BeatmapSection.Unknown;
				}
				else if (trimmed.Length > 0)
					sections[current].Add(current == BeatmapSection.Events ? line.TrimEnd() : trimmed);
			}
		}
		return sections;
	}

	/// <summary>
	/// Writes the beatmap's .osu file from its settings, timing points, bookmarks and the edited objects, keeping its events and colours.
	/// </summary>
	internal void Save(fenvivik.GameplayElements.Beatmaps.Beatmap beatmap)
	{
		// The file is read before it is overwritten, so its editor lines, events and colours can
		// be carried over.
		Dictionary<BeatmapSection, List<string>> kept = ReadSections(beatmap);
		System.Globalization.NumberFormatInfo nf = fenvivik.GameBase.NumberFormat;
		string path = beatmap.GetBeatmapFilePath();
		// The whole file goes to a .tmp copy first, so an exception while writing leaves the
		// original untouched. UTF8Encoding(false) writes no byte-order mark.
		using (StreamWriter w = new StreamWriter(path + @".tmp", false, new System.Text.UTF8Encoding(false)))
		{
			w.WriteLine(@"fenvivik file format v" + fenvivik.GameplayElements.Beatmaps.Beatmap.BEATMAP_VERSION);
			w.WriteLine();
			w.WriteLine(@"[General]");
			w.WriteLine(@"AudioFilename: " + beatmap.audioPath);
			if (beatmap.audioFilename != null)
				w.WriteLine(@"AudioHash: " + beatmap.audioFilename);
			w.WriteLine(@"AudioLeadIn: " + beatmap.previewTime);
			w.WriteLine(@"PreviewTime: " + beatmap.trackStartOffset);
			w.WriteLine(@"Countdown: " + (int)beatmap.countdownSpeed);
			w.WriteLine(@"SampleSet: " + beatmap.sampleSet);
			// Written only when this beatmap is the active one and its current custom set is
			// Custom1.
			if (TimingHelper.GetActiveBeatmap() == beatmap && TimingHelper.CurrentCustomSet() == CustomSet.Custom1)
				w.WriteLine(@"CustomSamples: 1");
			w.WriteLine(@"StackLeniency: " + beatmap.sampleVolume.ToString(nf));
			w.WriteLine(@"Mode: " + (int)beatmap.GetPlayMode());
			w.WriteLine(@"LetterboxInBreaks: " + (beatmap.letterboxInBreaks ? 1 : 0));
			w.WriteLine(@"WidescreenStoryboard: " + (beatmap.useSkinSprites ? 1 : 0));
			if (beatmap.skinFolder.Length > 0)
				w.WriteLine(StringTable.Lookup(1402512272) + @": " + beatmap.skinFolder);
			w.WriteLine(StringTable.Lookup(1402512034) + @": " + beatmap.skinOverride);
			w.WriteLine(@"AlwaysShowPlayfield: " + (beatmap.widescreenStoryboard ? 1 : 0));
			w.WriteLine(@"EpilepsyWarning: " + (beatmap.EpilepsyWarning ? 1 : 0));
			w.WriteLine(StringTable.Lookup(1402511990) + @": " + beatmap.countdown);
			w.WriteLine(@"SpecialStyle: " + (beatmap.useStoryboardBreaks ? 1 : 0));
			w.WriteLine(@"TimelineZoom: " + beatmap.playbackRate.ToString(nf));
			w.WriteLine(@"SamplesMatchPlaybackRate: " + (beatmap.useHitCircleOutline ? 1 : 0));
			w.WriteLine();
			w.WriteLine(@"[Editor]");
			// Kept editor lines are copied except the old bookmarks, which are replaced by
			// ComboNumbers.
			foreach (string line in kept[BeatmapSection.Editor])
				if (!line.StartsWith(@"Bookmarks:"))
					w.WriteLine(line);
			if (ComboNumbers != null && ComboNumbers.Count > 0)
				w.WriteLine(@"Bookmarks: " + string.Join(@",", ComboNumbers));
			w.WriteLine();
			w.WriteLine(@"[Metadata]");
			w.WriteLine(@"Title:" + beatmap.Title);
			if (beatmap.TitleUnicode != null)
				w.WriteLine(@"TitleUnicode:" + beatmap.TitleUnicode);
			w.WriteLine(@"Artist:" + beatmap.Artist);
			if (beatmap.ArtistUnicode != null)
				w.WriteLine(@"ArtistUnicode:" + beatmap.ArtistUnicode);
			w.WriteLine(StringTable.Lookup(1402512136) + @":" + beatmap.creator);
			w.WriteLine(@"Version:" + beatmap.difficultyName);
			w.WriteLine(@"Source:" + beatmap.source);
			w.WriteLine(@"Tags:" + beatmap.Tags);
			w.WriteLine(@"BeatmapID:" + beatmap.beatmapSetId);
			w.WriteLine(@"BeatmapSetID:" + beatmap.beatmapId);
			w.WriteLine();
			w.WriteLine(@"[Difficulty]");
			w.WriteLine(@"HPDrainRate:" + beatmap.DifficultyHpDrainRate.ToString(nf));
			w.WriteLine(@"CircleSize:" + beatmap.DifficultyCircleSize.ToString(nf));
			w.WriteLine(@"OverallDifficulty:" + beatmap.DifficultyOverall.ToString(nf));
			w.WriteLine(@"ApproachRate:" + beatmap.DifficultyApproachRate.ToString(nf));
			w.WriteLine(@"SliderMultiplier:" + beatmap.DifficultySliderMultiplier.ToString(nf));
			w.WriteLine(@"SliderTickRate:" + beatmap.DifficultySliderTickRate.ToString(nf));
			w.WriteLine();
			w.WriteLine(@"[Events]");
			// A background line is made up only when the file had no event lines at all.
			if (kept[BeatmapSection.Events].Count == 0 && !string.IsNullOrEmpty(beatmap.backgroundFile))
				w.WriteLine(@"0,0,""" + beatmap.backgroundFile + @"""");
			foreach (string line in kept[BeatmapSection.Events])
				if (Storyboard == null || !line.StartsWith(@"Sample,") && !line.StartsWith(@"5,"))
					w.WriteLine(line);
			if (Storyboard != null)
				foreach (PlaybackPoint p in Storyboard.Samples)
					w.WriteLine(string.Join(@",", @"Sample", p.Time, (int)p.Group, @"""" + p.FileName + @"""", p.Combo));
			w.WriteLine();
			w.WriteLine(@"[TimingPoints]");
			foreach (TimingPoint t in beatmap.timingPoints)
				w.WriteLine(string.Join(@",", t.time.ToString(nf), t.beatLength.ToString(nf), (int)t.Meter, (int)t.SampleSet, (int)t.CustomSampleSet, t.Volume, t.IsTimingChange() ? 1 : 0, (int)t.Effects));
			if (kept[BeatmapSection.Colours].Count > 0 || ComboColours.Count > 0)
			{
				w.WriteLine();
				w.WriteLine(@"[Colours]");
				foreach (string line in kept[BeatmapSection.Colours])
					if (!line.StartsWith(@"Combo"))
						w.WriteLine(line);
				for (int i = 0; i < ComboColours.Count; i++)
					w.WriteLine(@"Combo" + (i + 1) + @" : " + ComboColours[i].R + @"," + ComboColours[i].G + @"," + ComboColours[i].B);
			}
			w.WriteLine();
			w.WriteLine(@"[HitObjects]");
			foreach (HitObject2 h in HitObjects)
				w.WriteLine(FormatHitObject(h, nf));
		}
		File.Copy(path + @".tmp", path, true);
		File.Delete(path + @".tmp");
		// Object times were read with editorTimeOffset added and are written as they stand, so the
		// offset is cleared to keep the next load from shifting them again.
		beatmap.formatVersion = fenvivik.GameplayElements.Beatmaps.Beatmap.BEATMAP_VERSION;
		beatmap.editorTimeOffset = 0;
		if (!beatmap.SaveBeatmaps.Contains(beatmap))
			beatmap.SaveBeatmaps.Add(beatmap);
	}

	/// <summary>
	/// One [HitObjects] line in the shape ParseHitObject reads; a circle lasting past its start is a hold.
	/// </summary>
	private static string FormatHitObject(HitObject2 h, System.Globalization.NumberFormatInfo nf)
	{
		SliderObject slider = h as SliderObject;
		// An object that is neither a slider nor a spinner but ends after it starts is written as
		// a hold.
		bool spinner = h is SpinnerObject, hold = slider == null && !spinner && h.EndTime > h.StartTime;
		HitObjectType kind = slider != null ? HitObjectType.Slider : spinner ? HitObjectType.Spinner : hold ? HitObjectType.Hold : HitObjectType.Normal;
		if (h.NewCombo)
			kind |= HitObjectType.NewCombo | (HitObjectType)((h.StackIndex << 4) & (int)HitObjectType.ColourHax);
		// The fourth field, volume, is always written as 0, which ParseSamples treats as its
		// default.
		string samples = string.Join(@":", (int)h.HeadSprite, (int)h.TailSprite, (int)h.Judgement, 0, h.SampleName ?? string.Empty);
		string line = string.Join(@",", (int)Math.Round(h.BasePosition.X), (int)Math.Round(h.BasePosition.Y), h.StartTime, (int)kind, (int)h.SoundType);
		if (spinner)
			return line + @"," + h.EndTime + @"," + samples;
		if (hold)
			return line + @"," + h.EndTime + @":" + samples;
		if (slider == null)
			return line + @"," + samples;
		// The reverse of the parse: any other curve type is written as B.
		string curve = slider.CurveType == CurveType.Catmull ? @"C" : slider.CurveType == CurveType.Linear ? @"L" : slider.CurveType == CurveType.PerfectCurve ? @"P" : @"B";
		// Point 0 is left out because it is the head written as x,y.
		for (int i = 1; i < slider.ControlPoints.Count; i++)
			curve += @"|" + (int)Math.Round(slider.ControlPoints[i].X) + @":" + (int)Math.Round(slider.ControlPoints[i].Y);
		List<string> sounds = new List<string>(), sets = new List<string>();
		// SegmentCount + 1 edges are written; missing per-edge values fall back to the object's
		// sound or to None. SegmentCount 2 gives 3 entries.
		for (int i = 0; i <= slider.SegmentCount; i++)
		{
			sounds.Add(((int)(i < slider.SoundTypes.Count ? slider.SoundTypes[i] : h.SoundType)).ToString());
			sets.Add((int)(i < slider.SegmentSamples.Count ? slider.SegmentSamples[i] : HitObjectItem.None) + @":" + (int)(i < slider.RepeatSamples.Count ? slider.RepeatSamples[i] : HitObjectItem.None));
		}
		// SegmentCount goes in the field ParseHitObject reads as the repeat count.
		return string.Join(@",", line, curve, slider.SegmentCount, slider.SpatialLength.ToString(nf), string.Join(@"|", sounds), string.Join(@"|", sets), samples);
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
		// The horizontal position is scaled by 41 over the multiplier; x 256 at multiplier 1 gives
		// 10496.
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
		// The gap in real time is never under 16 ms. Example at timeRate 1: starts 1000 and 1100,
		// no movement and a previous speed of 1 give 1 × 0.2^0.1 ≈ 0.851 plus 12.5 × 10 / 100 =
		// 1.25, about 2.10. Objects must be processed in order, because each call reads the
		// previous speed.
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
		// Formats the five fields, in declaration order, with a looked-up format string.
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
