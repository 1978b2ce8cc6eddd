/*
 * Frame-stepped animations: each Do call advances a running animation by one tick, and when it
 * reaches its goal it calls Complete. Complete only flips IsRunning and IsCompleted; OnEnd
 * handlers run separately through End, which the Animator calls. NumberAnimation reports its float
 * to a callback, BlockAnimation writes it into a Block's X, Y or Alpha, ListAnimation runs
 * children one after another and MultiAnimation runs them side by side. Begin must be called
 * before Do has any effect, because every Do here checks IsRunning first.
 */
using System;
using System.Collections.Generic;

namespace MonoInterface
{
    public abstract class Animation
    {
        public event Action OnStart;
        public event Action OnEnd;
        public bool IsRunning { get; set; }        
        public bool IsCompleted { get; set; }

        public abstract void Do();

        /// <summary>
        /// Resets both flags so a finished animation can be started again. Subclasses set their
        /// starting values before calling this, so OnStart handlers already see them.
        /// </summary>
        public virtual void Begin()
        {
            IsRunning = true;
            IsCompleted = false;
            if (OnStart != null)
            {
                OnStart();
            }
        }

        /// <summary>
        /// Only changes state and does not raise OnEnd. Whoever drives the animation calls End
        /// afterwards, as the Animator does for each completed entry.
        /// </summary>
        public void Complete()
        {
            IsRunning = false;
            IsCompleted = true;
        }

        public void End()
        {
            if (OnEnd != null)
            {
                OnEnd();
            }
        }
        
        public Animation(Action onStart = null, Action onEnd = null)
        {
            OnStart = onStart;
            OnEnd = onEnd;
        }
    }

    public class NumberAnimation : Animation
    {
        public float current;
        public float startValue;
        public float endValue;
        public float step;
        public Action<float> onStep;

        public override void Do()
        {
            if (IsRunning)
            {
                // Step is added before the check, so the first reported value is startValue +
                // step. Once current passes endValue it is clamped and completed, and onStep still
                // runs with the clamped value. Example: start 0, end 1, step 0.3 gives 0.3, 0.6,
                // 0.9, then 1.2 clamped to 1 and completed. A step of zero matches neither test,
                // so the animation never completes.
                current += step;
                if ((step > 0 && current > endValue) || (step < 0 && current < endValue))
                {
                    current = endValue;
                    Complete();
                }
                onStep(current);
            }
        }

        public NumberAnimation(float start, float end, float step, Action<float> onStep, Action onStart = null, Action onEnd = null) :base (onStart, onEnd)
        {
            this.onStep = onStep;
            startValue = start;
            endValue = end;
            this.step = step;
            IsRunning = false;
            IsCompleted = false;
        }

        public override void Begin()
        {
            current = startValue;
            base.Begin();
        }
    }

    public class BlockAnimation : Animation
    {
        public enum properties { X, Y, Alpha };

        public float current;
        public float startValue;
        public float endValue;
        public float step;
        public Block target;
        public properties property;

        public override void Do()
        {
            if (IsRunning)
            {
                // This uses the same clamping as NumberAnimation. X and Y are truncated to int
                // when written, so steps below 1 accumulate in current and move the block only
                // when the integer part changes.
                current += step;
                if ((step > 0 && current > endValue) || (step < 0 && current < endValue))
                {
                    current = endValue;
                    Complete();
                }
                switch(property)
                {
                    case properties.X:
                        target.X = (int)current;
                        break;
                    case properties.Y:
                        target.Y = (int)current;
                        break;
                    case properties.Alpha:
                        target.Alpha = current;
                        break;
                }
            }
        }

        /// <summary>
        /// The target may be left null here and supplied later through SetTarget. Do dereferences
        /// it, so it must be set before the animation runs.
        /// </summary>
        public BlockAnimation(properties property, float start, float end, float step, Action onStart = null, Action onEnd = null, Block target = null) :base (onStart, onEnd)
        {
            this.property = property;
            startValue = start;
            endValue = end;
            this.step = step;
            this.target = target;
            IsRunning = false;
            IsCompleted = false;
        }

        public void SetTarget(Block target)
        {
            this.target = target;
        }

        public override void Begin()
        {
            current = startValue;
            base.Begin();
        }
    }

    public class ListAnimation : Animation
    {
        public List<Animation> Children;
        /// <summary>
        /// Index of the child that is currently being stepped.
        /// </summary>
        int _current;

        public override void Do()
        {
            if (IsRunning)
            {
                Children[_current].Do();  //perfoming current animation
                if (Children[_current].IsCompleted) // check for completeness
                {
                    // The next child is begun in the same tick as its predecessor's completion,
                    // but it is first stepped on the following Do.
                    if (_current + 1 < Children.Count)
                    {
                        _current++;   //if completed get next animation
                        Children[_current].Begin(); // start it
                    } else
                    {
                        Complete(); // if is last animation complete the MEGA-Animation
                    }
                }
            }
        }

        public override void Begin()
        {
            // Requires at least one child, because indexing an empty list throws. The first child
            // is started before this list's own OnStart fires.
            _current = 0;
            Children[_current].Begin();
            base.Begin();
        }

        public ListAnimation(Action onStart, Action onEnd) : base(onStart, onEnd)
        {
            Children = new List<Animation>();
        }

        public T AddChild<T>(T child) where T : Animation
        {
            Children.Add(child);
            return child;
        }
    }

    public class MultiAnimation : Animation
    {
        public List<Animation> Children;

        public override void Do()
        {
            if (IsRunning)
            {
                // Children that already finished keep receiving Do. Their own IsRunning check
                // makes that a no-op for every animation type in this file.
                foreach (var animation in Children)
                {
                    animation.Do();
                }

                // Completes only once all children report IsCompleted. An empty list completes on
                // the first tick.
                bool complete = true;

                foreach (Animation animation in Children)
                {
                    if (!animation.IsCompleted)
                    {
                        complete = false;
                    }
                }

                if (complete)
                {
                    Complete();
                }
            }
        }

        public override void Begin()
        {
            foreach (var animation in Children)
            {
                animation.Begin();
            }
            
            base.Begin();
        }

        public MultiAnimation(params Animation[] children) : base(null, null)
        {
            Children = new List<Animation>();
            Children.AddRange(children);
        }

        public MultiAnimation(Action onStart = null, Action onEnd = null, params Animation[] children) : base(onStart, onEnd)
        {
            Children = new List<Animation>();
            Children.AddRange(children);
        }

        public T AddChild<T>(T child) where T : Animation
        {
            Children.Add(child);
            return child;
        }
    }
}
