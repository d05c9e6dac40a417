/*
 * Records each new worker in a shared static list of weak references, letting code enumerate live
 * workers without preventing their collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MixConfigurator.Communication
{
    public class CollectibleBackgroundWorker : BackgroundWorker
    {
        public static List<WeakReference> instances = new List<WeakReference>();
        public CollectibleBackgroundWorker()
            : base()
        {
            instances.Add(new WeakReference(this));
        }
    }
}
