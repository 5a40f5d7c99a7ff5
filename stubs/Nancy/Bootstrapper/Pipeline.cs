// Stand-in for Nancy: only what this project calls.
using System;
using System.Collections.Generic;

namespace Nancy.Bootstrapper
{
    /// <summary>
    /// Only stores its items in order; Nancy's own pipeline types also run them.
    /// </summary>
    public class Pipeline<TDelegate> where TDelegate : Delegate
    {
        public List<TDelegate> Items { get; } = new List<TDelegate>();

        public void AddItemToEndOfPipeline(TDelegate item)
        {
            Items.Add(item);
        }

        public static Pipeline<TDelegate> operator +(Pipeline<TDelegate> pipeline, TDelegate item)
        {
            pipeline.AddItemToEndOfPipeline(item);
            return pipeline;
        }

        internal Pipeline<TDelegate> Copy()
        {
            var copy = new Pipeline<TDelegate>();
            copy.Items.AddRange(Items);
            return copy;
        }
    }
}
