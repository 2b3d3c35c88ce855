// Stand-in for Unity's assets and built-in components (Texture2D with real pixels, Font,
// Material, AudioClip, AudioSource, AudioListener, colliders, Camera, GUI): the members the
// game's scripts call. Art and sounds are not here, so loaded assets are blank.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32, RGB24, RGBA32 }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    /// <summary>Pixels are kept row by row from the bottom, as in Unity.</summary>
    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D() : this(2, 2)
        {
        }

        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipmap = false)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public Color[] GetPixels(int miplevel = 0)
        {
            return (Color[])pixels.Clone();
        }

        public Color GetPixel(int x, int y)
        {
            return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)] = color;
        }

        public void SetPixels(Color[] colors)
        {
            Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        }

        public void Apply()
        {
        }

        public bool LoadImage(byte[] data)
        {
            try
            {
                using (Bitmap bmp = new Bitmap(new MemoryStream(data)))
                {
                    width = bmp.Width;
                    height = bmp.Height;
                    pixels = new Color[width * height];
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            System.Drawing.Color c = bmp.GetPixel(x, height - 1 - y);
                            pixels[y * width + x] = new Color(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f);
                        }
                    }
                }
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public byte[] EncodeToPNG()
        {
            using (Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Color c = pixels[y * width + x];
                        bmp.SetPixel(x, height - 1 - y, System.Drawing.Color.FromArgb(Byte(c.a), Byte(c.r), Byte(c.g), Byte(c.b)));
                    }
                }
                MemoryStream ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        static int Byte(float v)
        {
            return (int)Math.Round(Mathf.Clamp01(v) * 255);
        }
    }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public class Font : Object { }

    public class AudioClip : Object
    {
        public float length = 1f;
    }

    /// <summary>Plays a clip for the clip's length and prints a line for each play, pause and stop.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        float endTime = -1;
        float position;

        /// <summary>The playing position in seconds; set while stopped or paused, it is where Play starts.</summary>
        public float time
        {
            get { return endTime >= 0 && clip != null ? clip.length - (endTime - Time.time) : position; }
            set
            {
                if (endTime >= 0 && clip != null)
                {
                    endTime = Time.time + clip.length - value;
                }
                else
                {
                    position = value;
                }
            }
        }

        public bool isPlaying
        {
            get { return clip != null && endTime >= 0 && (loop || Time.time < endTime); }
        }

        string ClipName
        {
            get { return clip == null ? "(none)" : clip.name; }
        }

        public void Play()
        {
            Debug.Log("[audio] " + gameObject.name + " play " + ClipName + (loop ? " (loop)" : "") + (position > 0 ? " from " + position.ToString("0.##") + " s" : ""));
            endTime = clip == null ? -1 : Time.time + clip.length - position;
            position = 0;
        }

        public void Stop()
        {
            Debug.Log("[audio] " + gameObject.name + " stop " + ClipName);
            endTime = -1;
            position = 0;
        }

        public void Pause()
        {
            Debug.Log("[audio] " + gameObject.name + " pause " + ClipName);
            if (isPlaying)
            {
                position = time;
                endTime = -1;
            }
        }
    }

    public class AudioListener : Behaviour { }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider { }

    public class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D { }

    /// <summary>World units are pixels; the main camera covers the whole screen.</summary>
    public class Camera : Behaviour
    {
        static Camera mainCamera;
        public Rect rect = new Rect(0, 0, 1, 1);
        public float orthographicSize = 1f;

        public static Camera main
        {
            get
            {
                if (!mainCamera)
                {
                    mainCamera = new GameObject("Main Camera").AddComponent<Camera>();
                }
                return mainCamera;
            }
        }

        public Vector3 ScreenToViewportPoint(Vector3 p)
        {
            return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            return p;
        }
    }

    public static class GUI
    {
        public static Color color = Color.white;

        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }
}
