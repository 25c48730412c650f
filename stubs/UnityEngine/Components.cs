// Stand-in for the Unity engine's built-in components and assets (not the engine itself). There is
// no renderer, audio device or physics engine: these hold the state the scripts set and read.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public int sortingOrder { get; set; }
    }

    public class TrailRenderer : Renderer
    {
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
    }

    /// <summary>
    /// No renderer: the animation parameters drive nothing here.
    /// </summary>
    public class Animator : Behaviour
    {
        public void SetInteger(string name, int value)
        {
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public bool loop
            {
                get { return _system._loop; }
                set { _system._loop = value; }
            }
        }

        private bool _loop;

        public MainModule main => new MainModule(this);

        /// <summary>
        /// No renderer: there are no particles to show.
        /// </summary>
        public void Play()
        {
        }

        public void Play(bool withChildren)
        {
        }
    }

    public class Collider2D : Behaviour
    {
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1, 1);

        internal bool Overlaps(BoxCollider2D other)
        {
            Vector3 a = transform.position;
            Vector3 b = other.transform.position;
            return Math.Abs(a.x - b.x) * 2 < size.x + other.size.x && Math.Abs(a.y - b.y) * 2 < size.y + other.size.y;
        }
    }

    /// <summary>
    /// An orthographic camera: maps screen and viewport points to the world and back.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);

        private float HalfWidth => orthographicSize * Screen.width / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 point)
        {
            Vector3 center = transform.position;
            return new Vector3(center.x + (point.x / Screen.width - 0.5f) * 2 * HalfWidth,
                center.y + (point.y / Screen.height - 0.5f) * 2 * orthographicSize, point.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 point)
        {
            Vector3 center = transform.position;
            return new Vector3((point.x - center.x) / (2 * HalfWidth) + 0.5f,
                (point.y - center.y) / (2 * orthographicSize) + 0.5f, point.z - center.z);
        }
    }

    /// <summary>
    /// A texture in memory. With no renderer, ReadPixels leaves the pixels blank; EncodeToPNG
    /// writes them as a real PNG file.
    /// </summary>
    public class Texture2D : Object
    {
        private readonly int _width;
        private readonly int _height;
        private readonly byte[] _pixels;

        public Texture2D(int width, int height)
        {
            _width = width;
            _height = height;
            _pixels = new byte[width * height * 4];
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }

        public byte[] EncodeToPNG()
        {
            var image = new MemoryStream();
            using (var zlib = new ZLibStream(image, CompressionLevel.Fastest, true))
            {
                for (int row = 0; row < _height; row++)
                {
                    zlib.WriteByte(0);
                    zlib.Write(_pixels, row * _width * 4, _width * 4);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new MemoryStream();
            header.Write(BigEndian(_width));
            header.Write(BigEndian(_height));
            header.Write(new byte[] { 8, 6, 0, 0, 0 });
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", image.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte[] BigEndian(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typed)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            png.Write(BigEndian(data.Length));
            png.Write(typed);
            png.Write(BigEndian((int)~crc));
        }
    }
}
