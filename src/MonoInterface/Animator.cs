/*
 * Holds the running animations and steps each of them once per Do call. Finished ones are gathered
 * into a separate list during the loop and removed afterwards, because removing from Animations
 * while enumerating it would throw. End is called on each just before its removal, so OnEnd
 * handlers run once per completion.
 */
using System.Collections.Generic;

namespace MonoInterface
{
    public class Animator
    {
        public List<Animation> Animations { get; set; }

        List<Animation> completed = new List<Animation>();

        public T AddChild<T>(T child) where T : Animation
        {
            Animations.Add(child);
            return child;
        }

        public Animator()
        {
            Animations = new List<Animation>();
        }

        public void Do()
        {
            foreach (var animation in Animations)
            {
                animation.Do();
                if (animation.IsCompleted)
                {
                    completed.Add(animation);
                }
            }
            if (completed.Count > 0)
            {
                foreach(var compl in completed)
                {
                    compl.End();
                    Animations.Remove(compl);
                }
                completed.Clear();
            }
        }
    }
}
