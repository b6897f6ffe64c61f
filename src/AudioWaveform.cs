/*
 * Draws the live output of an AudioSource as a bar graph into a texture shown by a UI Image. Start
 * builds a 400x80 RGBA texture, puts it in a sprite on waveformImage and sizes the sample buffer.
 * Update then redraws about once per updateInterval. Each redraw reads the newest output samples,
 * picks one sample per bar, fills a fresh pixel array and uploads it. UpdateWaveformByMask is
 * another way to redraw: it starts from backgroundImage's texture and clears bar-shaped areas from
 * the top down instead of painting yellow bars.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioWaveform : MonoBehaviour
{
    public AudioSource audioSource;
    public Image waveformImage;
    public Image backgroundImage;
    public int sampleRate = 44100;
    /// <summary>
    /// Milliseconds: Update divides it by 1000, and Start uses it to size the sample buffer.
    /// </summary>
    public int updateInterval = 100;
    public int numBars = 100;
    public int barSpace = 4;
    /// <summary>
    /// Height multiplier used only by UpdateWaveform; rows past textureHeight are clipped.
    /// </summary>
    public int barHeightRadio = 2;

    private float[] samples;
    private Texture2D waveformTexture;
    private int textureWidth = 400;
    private int textureHeight = 80;

    void Start()
    {
        waveformTexture = new Texture2D(textureWidth, textureHeight, TextureFormat.RGBA32, false);
        waveformImage.sprite = Sprite.Create(waveformTexture, new Rect(0, 0, textureWidth, textureHeight), new Vector2(0.5f, 0.5f));
        waveformImage.preserveAspect = true;

        // Integer order matters. With the defaults, 44100/100 = 441, then 441*100 = 44100, then
        // 44100/1000 = 44 samples, raised to a power of two (64) as GetOutputData needs.
        samples = new float[Mathf.NextPowerOfTwo(sampleRate / 100 * updateInterval / 1000)];
    }

    void Update()
    {
        // True on the frame whose deltaTime crosses an interval boundary. Example with 0.1 s
        // intervals: at Time.time 0.205 the remainder is 0.005, which is below a 0.016 frame, so
        // it redraws. If a frame lasts longer than the interval, the test passes on every frame.
        if (Time.time % (updateInterval / 1000f) < Time.deltaTime)
        {
            UpdateWaveform();
        }
    }
    void UpdateWaveform()
    {
        audioSource.GetOutputData(samples, 0);

        // A new array is all Color.clear, so any pixel not painted below stays transparent.
        Color[] colors = new Color[textureWidth * textureHeight];

        // Integer division: 400/100 gives 4 columns per bar. Leftover columns on the right stay
        // blank, and more than 400 bars gives width 0, so nothing is drawn.
        int segmentWidth = textureWidth / numBars;

        for (int i = 0; i < numBars; i++)
        {
            // Spreads bars over the buffer. With 64 samples and 100 bars, bar 50 reads index
            // floor(0.5*64)=32, and neighbouring bars can read the same sample.
            int sampleIndex = Mathf.FloorToInt((float)i / numBars * samples.Length);
            // A sample of 0.25 gives floor(0.25*80)=20 rows, doubled to 40 by barHeightRadio. Rows
            // grow up from y=0, the bottom of the texture.
            int barHeight = Mathf.FloorToInt(Mathf.Abs(samples[sampleIndex]) * textureHeight);
            for(int x = i * segmentWidth; x < (i + 1) * segmentWidth; x++)
            {
                for(int y = 0; y < barHeight*barHeightRadio; y++)
                {
                    if (y < textureHeight)
                    {
                        colors[y * textureWidth + x] = Color.yellow;
                    }
                }
            }
        }
        // Clears the first barSpace columns of each bar to make gaps, but only if some of the bar
        // would be left. The defaults, 4 and 4, fail this test, so no gaps are drawn.
        if (segmentWidth > barSpace)
        {
            for (int i = 0; i < numBars; i++)
            {
                for (int x1 = i * segmentWidth; x1 < i * segmentWidth + barSpace; x1++)
                {
                    for (int y = 0; y < textureHeight; y++)
                    {
                        colors[y * textureWidth + x1] = Color.clear;
                    }
                }
            }
        }

        // SetPixels needs exactly width*height colors, and Apply uploads them to the GPU; without
        // Apply the image does not change.
        waveformTexture.SetPixels(colors);
        waveformTexture.Apply();
    }
    void UpdateWaveformByMask()
    {
        audioSource.GetOutputData(samples, 0);

        Color[] colors = new Color[textureWidth * textureHeight];
        // GetPixel reads the background sprite's texture directly, so that texture must be
        // readable from script.
        Texture2D backTexture = backgroundImage.sprite.texture;
        // 获取要绘制的技术背景图的像素颜色数组
        for (int x = 0; x < textureWidth; x++)
        {
            for (int y = 0; y < textureHeight; y++)
            {
                Color pixelColor = backTexture.GetPixel(x, y);
                colors[y * textureWidth + x] = pixelColor;
            }
        }

        // 计算波形遮罩
        int segmentWidth = textureWidth / numBars;

        for (int i = 0; i < numBars; i++)
        {
            int sampleIndex = Mathf.FloorToInt((float)i / numBars * samples.Length);
            int barHeight = Mathf.FloorToInt(Mathf.Abs(samples[sampleIndex]) * textureHeight);
            for (int x = i * segmentWidth; x < (i + 1) * segmentWidth; x++)
            {
                for (int y = 0; y < barHeight; y++)
                {
                    // Counts rows from the top down and makes them transparent, so the background
                    // is cut away where the bars are. No barHeightRadio here, so a sample within
                    // ±1 never goes past the texture.
                    colors[(textureHeight - 1 - y) * textureWidth + x] = Color.clear;
                }
            }
        }
        if (segmentWidth > barSpace)
        {
            for (int i = 0; i < numBars; i++)
            {
                for (int x1 = i * segmentWidth; x1 < i * segmentWidth + barSpace; x1++)
                {
                    for (int y = 0; y < textureHeight; y++)
                    {
                        colors[y * textureWidth + x1] = Color.clear;
                    }
                }
            }
        }
        waveformTexture.SetPixels(colors);
        waveformTexture.Apply();
    }
}
