// Stand-in for UniRx (neuecc): working replacement of ObserveEveryValueChanged + Subscribe(Action<T>), polled once a frame on EngineLoop.Tick.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public static class ObserveExtensions
    {
        /// <summary>Publishes the selected value at once, then again on each frame where it differs from the last one.</summary>
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector)
        {
            // UniRx's version also takes an optional frame timing and a fast destroy check; here
            // neither exists, and every subscription polls once per EngineLoop.Tick.
            return new EveryValueChangedObservable<TSource, TProperty>(source, propertySelector);
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Subscribe(new ActionObserver<T>(onNext));
        }
    }

    internal sealed class ActionObserver<T> : IObserver<T>
    {
        readonly Action<T> onNext;

        public ActionObserver(Action<T> onNext)
        {
            this.onNext = onNext;
        }

        public void OnNext(T value)
        {
            if (onNext != null)
                onNext(value);
        }

        public void OnError(Exception error)
        {
            throw error;
        }

        public void OnCompleted()
        {
        }
    }

    internal sealed class EveryValueChangedObservable<TSource, TProperty> : IObservable<TProperty>
    {
        readonly TSource source;
        readonly Func<TSource, TProperty> selector;

        public EveryValueChangedObservable(TSource source, Func<TSource, TProperty> selector)
        {
            this.source = source;
            this.selector = selector;
        }

        public IDisposable Subscribe(IObserver<TProperty> observer)
        {
            return new Subscription(this, observer);
        }

        sealed class Subscription : IDisposable
        {
            readonly EveryValueChangedObservable<TSource, TProperty> parent;
            readonly IObserver<TProperty> observer;
            TProperty last;
            bool disposed;

            public Subscription(EveryValueChangedObservable<TSource, TProperty> parent, IObserver<TProperty> observer)
            {
                this.parent = parent;
                this.observer = observer;
                if (SourceGone())
                {
                    disposed = true;
                    observer.OnCompleted();
                    return;
                }
                last = parent.selector(parent.source);
                EngineLoop.Tick += Check;
                observer.OnNext(last);
            }

            bool SourceGone()
            {
                object s = parent.source;
                if (s == null)
                    return true;
                // A destroyed engine object compares equal to null: the stream then completes, as UniRx does.
                UnityEngine.Object o = s as UnityEngine.Object;
                return !ReferenceEquals(o, null) && o == null;
            }

            void Check()
            {
                if (disposed)
                    return;
                if (SourceGone())
                {
                    Dispose();
                    observer.OnCompleted();
                    return;
                }
                TProperty current = parent.selector(parent.source);
                if (!EqualityComparer<TProperty>.Default.Equals(current, last))
                {
                    last = current;
                    observer.OnNext(current);
                }
            }

            public void Dispose()
            {
                if (disposed)
                    return;
                disposed = true;
                EngineLoop.Tick -= Check;
            }
        }
    }
}
