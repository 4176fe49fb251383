/*
 * SetData copies the clip's interleaved samples, works out how many sample frames fall in one unit
 * of timeline width, and marks the mesh dirty. OnPopulateMesh then steps across the rect in
 * columns of columnWidth. For each column it takes the largest absolute sample and adds a quad
 * centred on the rect's middle height, scaled so that a peak of 1 fills the height.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// A media keyframe's sound drawn as a waveform from the left of its rect at the timeline's
    /// scale: a bar every columnWidth, as tall as the loudest sample under it, up to the rect's end.
    /// </summary>
    public class WaveformImageView : MaskableGraphic
    {
        [SerializeField] private TimeStampView timeStampView;
        [SerializeField] private float columnWidth = 2f;

        private float[] samples = new float[0];
        private int channels = 1;
        private float samplesPerX;

        public void SetData(BotMediaEffector effector, MediaKeyframe keyframe)
        {
            AudioClip clip = effector.GetAudioSource()?.clip;
            // Without a clip the array is empty, so OnPopulateMesh draws nothing; channels and
            // samplesPerX keep their earlier values.
            samples = new float[clip == null ? 0 : clip.samples * clip.channels];
            if (clip != null)
            {
                clip.GetData(samples, 0);
                channels = clip.channels;
                // Dividing the clip's frequency by the width of one second gives sample frames per
                // unit of width; for example, 44100 Hz at 100 units per second gives 441.
                samplesPerX = clip.frequency / timeStampView.GetRectTransformPositionFromPlaytime(1f, true);
            }
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = rectTransform.rect;
            List<UIVertex> vertices = new List<UIVertex>();
            List<int> indices = new List<int>();
            for (float x = 0f; x < r.width; x += columnWidth)
            {
                int start = (int)(x * samplesPerX) * channels;
                int end = Mathf.Min(samples.Length, (int)((x + columnWidth) * samplesPerX) * channels);
                float peak = 0f;
                for (int i = start; i < end; i++)
                {
                    peak = Mathf.Max(peak, Mathf.Abs(samples[i]));
                }
                // A column that starts past the last sample ends the loop, so a short clip leaves
                // the rest of the rect empty.
                if (start >= samples.Length)
                {
                    break;
                }
                float half = peak * r.height / 2f;
                int first = vertices.Count;
                foreach (Vector2 corner in new[] { new Vector2(x, -half), new Vector2(x, half), new Vector2(x + columnWidth, half), new Vector2(x + columnWidth, -half) })
                {
                    vertices.Add(new UIVertex { position = corner + new Vector2(r.xMin, r.yMin + r.height / 2f), color = color });
                }
                indices.AddRange(new[] { first, first + 1, first + 2, first + 2, first + 3, first });
            }
            vh.AddUIVertexStream(vertices, indices);
        }
    }
}
