// Stand-in for the Unity engine's assets and GPU side. There is no GPU and no renderer here:
// materials, buffers and compute shaders keep what the scripts hand them, and no shader runs.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Resources.Load returns blank objects from a fixed table, made once per path and reused, and
    /// null for other paths; the GPU classes only record what they are given, so Dispatch computes
    /// nothing and GetData returns the last SetData, unlike Unity, which runs the kernel.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> Loaded = new();

        // The engine-side assets the scripts load, as blank placeholders.
        private static readonly Dictionary<string, Func<Object>> Assets = new()
        {
            ["ComputeShaders/ComputeNoiseOpt"] = () => new ComputeShader(),
            ["ComputeShaders/ComputeNoise"] = () => new ComputeShader(),
            ["Materials/NoisePreview"] = () => new CustomRenderTexture { material = new Material() },
        };

        public static T Load<T>(string path) where T : Object
        {
            if (!Loaded.TryGetValue(path, out var asset) && Assets.TryGetValue(path, out var create))
                Loaded[path] = asset = create();
            return asset as T;
        }
    }

    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class CustomRenderTexture : Texture
    {
        public Material material { get; set; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new();

        public void SetBuffer(string name, ComputeBuffer value) => _properties[name] = value;
        public void SetVector(string name, Vector4 value) => _properties[name] = value;
        public void SetInt(string name, int value) => _properties[name] = value;

        public ComputeBuffer GetBuffer(string name) => Get<ComputeBuffer>(name);
        public Vector4 GetVector(string name) => Get<Vector4>(name);
        public int GetInt(string name) => Get<int>(name);

        private T Get<T>(string name) => _properties.TryGetValue(name, out var value) ? (T)value : default;
    }

    public class ComputeBuffer : IDisposable
    {
        private Array _data;
        private bool _disposed;

        public ComputeBuffer(int count, int stride) => this.count = count;

        public int count { get; }

        public bool IsValid() => !_disposed;

        public void SetData(Array data) => _data = (Array)data.Clone();
        public void SetData<T>(List<T> data) => _data = data.ToArray();

        public void SetData<T>(NativeArray<T> data) where T : struct
        {
            var copy = new T[data.Length];
            data.CopyTo(copy);
            _data = copy;
        }

        // What was last set, or zeros: no shader writes into a buffer here.
        public void GetData(Array data)
        {
            if (_data == null) Array.Clear(data);
            else Array.Copy(_data, data, Math.Min(_data.Length, data.Length));
        }

        public void Dispose()
        {
            _disposed = true;
            _data = null;
        }
    }

    public class ComputeShader : Object
    {
        private readonly Dictionary<string, int> _kernels = new();
        private readonly Dictionary<(int, string), ComputeBuffer> _buffers = new();
        private readonly Dictionary<string, int> _ints = new();

        /// <summary>The kernel and thread groups of the last Dispatch, which runs nothing here.</summary>
        public (int kernel, int x, int y, int z) LastDispatch { get; private set; }

        public int FindKernel(string name)
        {
            // Any name gets the next free index, unlike Unity, which throws for a kernel the
            // shader lacks.
            if (!_kernels.TryGetValue(name, out int index)) _kernels[name] = index = _kernels.Count;
            return index;
        }

        public void SetBuffer(int kernel, string name, ComputeBuffer buffer) => _buffers[(kernel, name)] = buffer;
        public void SetInt(string name, int value) => _ints[name] = value;
        public void Dispatch(int kernel, int x, int y, int z) => LastDispatch = (kernel, x, y, z);

        public ComputeBuffer GetBuffer(int kernel, string name) => _buffers.GetValueOrDefault((kernel, name));
        public int GetInt(string name) => _ints.GetValueOrDefault(name);
    }
}
