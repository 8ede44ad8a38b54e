// Stand-in for the Unity engine's Unity.Collections, Unity.Jobs and Unity.Burst: a NativeArray over a
// managed array, jobs that run when they are scheduled (in turn, or over the thread pool), and Burst's attribute.
using System;
using System.Threading.Tasks;

namespace Unity.Collections
{
    /// <summary>
    /// Jobs here run at once inside Schedule, with ScheduleParallel going over Parallel.For, and
    /// every JobHandle reports complete, whereas Unity queues jobs for worker threads and Complete
    /// waits for them.
    /// </summary>
    public enum Allocator { Persistent }

    public class ReadOnlyAttribute : Attribute { }

    public class WriteOnlyAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] _items;

        public NativeArray(T[] array, Allocator allocator) => _items = (T[])array.Clone();
        public NativeArray(int length, Allocator allocator) => _items = new T[length];

        public T this[int index] { get => _items[index]; set => _items[index] = value; }
        public int Length => _items.Length;
        public bool IsCreated => _items != null;

        public void CopyTo(T[] array) => Array.Copy(_items, array, _items.Length);
        public void Dispose() => _items = null;
    }
}

namespace Unity.Jobs
{
    public interface IJobFor
    {
        void Execute(int index);
    }

    public struct JobHandle
    {
        public bool IsCompleted => true;
        public void Complete() { }
    }

    public static class IJobForExtensions
    {
        public static JobHandle Schedule<T>(this T job, int arrayLength, JobHandle dependency) where T : struct, IJobFor
        {
            for (int i = 0; i < arrayLength; i++) job.Execute(i);
            return default;
        }

        public static JobHandle ScheduleParallel<T>(this T job, int arrayLength, int innerloopBatchCount, JobHandle dependency)
            where T : struct, IJobFor
        {
            Parallel.For(0, arrayLength, i => job.Execute(i));
            return default;
        }
    }
}

namespace Unity.Burst
{
    public class BurstCompileAttribute : Attribute { }
}
