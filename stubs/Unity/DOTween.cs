// Stand-in for DOTween (DG.Tweening): tweens, sequences and the shortcut extensions that the project
// calls. Tweens really run: a static updater advances every playing tween by Time.deltaTime once a
// frame (Engine.OnFrame), with ease, delay, loops (Restart/Yoyo, -1 = endless), OnUpdate and
// OnComplete. Tweens play on their own from the frame after they are made, as DOTween's autoplay
// does. A tween whose target object was destroyed is killed silently (DOTween's safe mode).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Linear, InBack, OutBack, OutExpo, OutQuad }
    public enum LoopType { Restart, Yoyo }
    /// <summary>Both modes tween the raw angles here.</summary>
    public enum RotateMode { Fast, FastBeyond360 }

    public static class DOTween
    {
        static readonly List<Tween> _tweens = new List<Tween>();

        static DOTween()
        {
            Engine.OnFrame += Update;
            Engine.ResetHooks += () =>
            {
                foreach (var t in _tweens) t.killed = true;
                _tweens.Clear();
            };
        }

        internal static void Add(Tween t) => _tweens.Add(t);

        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            new TweenerCore<float>(null, getter, setter, endValue, duration, (a, b, k) => a + (b - a) * k);

        /// <summary>Kills the running tweens whose target or id is targetOrId; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            var count = 0;
            foreach (var t in _tweens.ToArray())
                if (!t.killed && !t.nested && (Same(t.target, targetOrId) || Same(t.id, targetOrId)))
                {
                    t.Kill(complete);
                    count++;
                }
            return count;
        }

        // Unity objects by reference (a destroyed object equals null and every other destroyed one).
        static bool Same(object a, object b) =>
            ReferenceEquals(a, b) || a != null && !(a is UnityEngine.Object) && a.Equals(b);

        static void Update()
        {
            var dt = Time.deltaTime;
            foreach (var t in _tweens.ToArray())
            {
                if (t.killed || t.nested || t.createdFrame == Time.frameCount) continue;
                if (t.TargetGone) { t.killed = true; continue; }
                try { t.Update(dt); }
                catch (Exception e)
                {
                    Debug.LogWarning("DOTween safe mode: a tween was killed after an error in its target or setter: " + e.Message);
                    t.killed = true;
                }
            }
            _tweens.RemoveAll(t => t.killed || t.nested);
        }

        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static float Evaluate(Ease ease, float k)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: return k;
                case Ease.InBack: return k * k * ((s + 1) * k - s);
                case Ease.OutBack: { var u = k - 1; return u * u * ((s + 1) * u + s) + 1; }
                case Ease.OutExpo: return k >= 1 ? 1 : 1 - (float)Math.Pow(2, -10 * k);
                default: return 1 - (1 - k) * (1 - k);
            }
        }
    }

    public abstract class Tween
    {
        internal object target, id;
        internal float delay, duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve curve;
        internal TweenCallback onUpdate, onComplete;
        internal bool killed, complete, nested, rendered;
        internal readonly int createdFrame;
        internal float elapsed;   // time since play began, delay included
        int _lastLoop;

        internal Tween()
        {
            createdFrame = Time.frameCount;
            DOTween.Add(this);
        }

        internal bool TargetGone => target is UnityEngine.Object o && o == null;
        /// <summary>Length with delay and loops (an endless tween counts one loop).</summary>
        internal float FullDuration => delay + duration * (loops < 0 ? 1 : loops);
        bool AtEnd(float time) => loops >= 0 && time >= duration * loops;

        /// <summary>Draws the tween at a point inside one loop; forward is false on a Yoyo's way back.</summary>
        internal abstract void Render(float local, bool forward);
        internal virtual void NewLoop() { }

        internal virtual void Kill() => killed = true;

        internal void Kill(bool completeFirst)
        {
            if (killed) return;
            if (completeFirst && loops >= 0)
            {
                elapsed = FullDuration;
                GotoTime(duration * loops);
                if (killed) return;
                Finish();
            }
            Kill();
        }

        /// <summary>One frame of a tween that plays on its own.</summary>
        internal void Update(float dt)
        {
            elapsed += dt;
            var time = elapsed - delay;
            if (time < 0) return;
            GotoTime(time);
            if (killed) return;
            DOTween.Fire(onUpdate);
            if (AtEnd(time) && !killed) Finish();
        }

        void Finish()
        {
            complete = true;
            DOTween.Fire(onComplete);
            Kill();
        }

        /// <summary>Puts a tween nested in a sequence at lt seconds from its start (delay included).</summary>
        internal void GotoNested(float lt)
        {
            elapsed = lt;
            var time = lt - delay;
            if (time < 0)
            {
                if (!rendered) return;
                time = 0;
            }
            rendered = true;
            GotoTime(time);
            DOTween.Fire(onUpdate);
            if (!AtEnd(time)) complete = false;
            else if (!complete)
            {
                complete = true;
                DOTween.Fire(onComplete);
            }
        }

        /// <summary>Renders the tween at a time after its delay, passing through every loop boundary on the way.</summary>
        void GotoTime(float time)
        {
            int loop;
            float local;
            if (duration <= 0)
            {
                loop = Math.Max(loops, 1) - 1;
                local = 0;
            }
            else
            {
                loop = (int)(time / duration);
                local = time - loop * duration;
                if (loops >= 0 && loop >= loops) { loop = loops - 1; local = duration; }
            }
            if (loop - _lastLoop > 1000) _lastLoop = loop - 1;   // a huge jump through endless loops
            while (_lastLoop < loop && !killed)
            {
                RenderLoop(_lastLoop, duration);
                _lastLoop++;
                NewLoop();
            }
            if (loop < _lastLoop) _lastLoop = loop;   // rewound by its sequence
            if (!killed) RenderLoop(loop, local);
        }

        void RenderLoop(int loop, float local)
        {
            var back = loopType == LoopType.Yoyo && loop % 2 == 1;
            Render(back ? duration - local : local, !back);
        }

        internal float Eased(float local)
        {
            var k = duration > 0 ? Math.Clamp(local / duration, 0f, 1f) : 1f;
            if (curve == null) return DOTween.Evaluate(ease, k);
            var last = curve.keys.Length > 0 ? curve.keys[curve.keys.Length - 1].time : 1f;
            return curve.Evaluate(k * last);
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() { }
    }

    /// <summary>A tween of one value through a getter and a setter; the start value is read when it first plays.</summary>
    internal sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> _getter;
        readonly DOSetter<T> _setter;
        readonly Func<T, T, float, T> _lerp;
        readonly T _end;
        T _start;
        bool _hasStart;

        internal TweenerCore(object target, DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            this.target = target;
            this.duration = duration;
            _getter = getter; _setter = setter; _end = end; _lerp = lerp;
        }

        internal override void Render(float local, bool forward)
        {
            if (!_hasStart) { _start = _getter(); _hasStart = true; }
            _setter(_lerp(_start, _end, Eased(local)));
        }

        internal void SetFrom(T from, bool setImmediately)
        {
            _start = from;
            _hasStart = true;
            if (setImmediately) _setter(from);
        }

        internal T Current => _getter();
    }

    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        readonly List<Item> _items = new List<Item>();
        float _lastStart;

        internal Sequence() { }

        internal void Insert(float at, Tween t, bool append)
        {
            if (t == null || t.nested || t.killed) return;
            t.nested = true;
            _items.Add(new Item { at = at, tween = t });
            if (append) _lastStart = at;
            duration = Math.Max(duration, at + t.FullDuration);
        }

        internal void AddCallback(TweenCallback callback) => _items.Add(new Item { at = duration, callback = callback });
        internal void AddInterval(float interval) => duration += interval;
        internal float LastStart => _lastStart;

        internal override void Render(float local, bool forward)
        {
            for (var n = 0; n < _items.Count && !killed; n++)
            {
                var item = _items[forward ? n : _items.Count - 1 - n];
                if (item.callback != null)
                {
                    // Callbacks fire on the way forward only.
                    if (forward && !item.fired && item.at <= local)
                    {
                        item.fired = true;
                        DOTween.Fire(item.callback);
                    }
                    continue;
                }
                var t = item.tween;
                if (t.killed || t.TargetGone) continue;
                var lt = local - item.at;
                if (lt < 0 && !t.rendered) continue;
                lt = Math.Clamp(lt, 0f, t.FullDuration);
                if (t.rendered && lt == t.elapsed) continue;
                t.GotoNested(lt);
            }
        }

        internal override void NewLoop()
        {
            if (loopType == LoopType.Restart) Render(0, false);
            foreach (var item in _items) item.fired = false;
        }

        internal override void Kill()
        {
            base.Kill();
            foreach (var item in _items) if (item.tween != null) item.tween.killed = true;
        }
    }

    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t) => t != null && !t.killed;
        public static bool IsComplete(this Tween t) => t != null && t.complete;
        public static void Kill(this Tween t, bool complete = false) => t?.Kill(complete);
        /// <summary>Tweens play on their own, so this only hands the tween back.</summary>
        public static T Play<T>(this T t) where T : Tween => t;
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t) { s.Insert(s.duration, t, true); return s; }
        public static Sequence Join(this Sequence s, Tween t) { s.Insert(s.LastStart, t, false); return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.AddCallback(callback); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.AddInterval(interval); return s; }

        /// <summary>Plays from fromValue to the end value (float tweens only).</summary>
        public static Tweener From(this Tweener t, float fromValue, bool setImmediately = true, bool isRelative = false)
        {
            // DOTween's own From also works on vector, colour and other tweeners, but in this stub
            // any tween other than a float one throws.
            if (!(t is TweenerCore<float> core)) throw new NotSupportedException("The DOTween stand-in supports From on float tweens only.");
            core.SetFrom(isRelative ? core.Current + fromValue : fromValue, setImmediately);
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; t.curve = null; return t; }
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { t.curve = animCurve; return t; }
        public static T SetId<T>(this T t, object objectId) where T : Tween { t.id = objectId; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween => t.SetLoops(loops, t.loopType);

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops < 0 ? -1 : Math.Max(loops, 1);
            t.loopType = loopType;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        static float Lerp(float a, float b, float k) => a + (b - a) * k;

        static Tweener Axis(Transform target, DOGetter<float> get, DOSetter<float> set, float endValue, float duration) =>
            new TweenerCore<float>(target, get, set, endValue, duration, Lerp);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            new TweenerCore<Vector3>(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, Vector3.LerpUnclamped);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) =>
            Axis(target, () => target.localPosition.x, x => { var p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
            Axis(target, () => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration);

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            new TweenerCore<Vector3>(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, Vector3.LerpUnclamped);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            new TweenerCore<Vector3>(target, () => target.localScale, v => target.localScale = v,
                new Vector3(endValue, endValue, endValue), duration, Vector3.LerpUnclamped);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration) =>
            Axis(target, () => target.localScale.x, x => { var s = target.localScale; s.x = x; target.localScale = s; }, endValue, duration);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration) =>
            Axis(target, () => target.localScale.y, y => { var s = target.localScale; s.y = y; target.localScale = s; }, endValue, duration);
    }

    public static class DOTweenModuleUI
    {
        static float Lerp(float a, float b, float k) => a + (b - a) * k;

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration) =>
            new TweenerCore<float>(target, () => target.anchoredPosition.x,
                x => { var p = target.anchoredPosition; p.x = x; target.anchoredPosition = p; }, endValue, duration, Lerp);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            new TweenerCore<Color>(target, () => target.color, c => target.color = c, endValue, duration, Color.LerpUnclamped);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            new TweenerCore<float>(target, () => target.alpha, a => target.alpha = a, endValue, duration, Lerp);

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            new TweenerCore<float>(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration, Lerp);

        public static Tweener DOFillAmount(this Image target, float endValue, float duration) =>
            new TweenerCore<float>(target, () => target.fillAmount, f => target.fillAmount = f, endValue, duration, Lerp);

        /// <summary>Types the end text out over the duration: each step shows a longer prefix of it.</summary>
        public static Tweener DOText(this Text target, string endValue, float duration) =>
            new TweenerCore<string>(target, () => target.text, s => target.text = s, endValue ?? "", duration,
                (from, to, k) => to.Substring(0, (int)Math.Round(Math.Clamp(k, 0f, 1f) * to.Length)));
    }
}
