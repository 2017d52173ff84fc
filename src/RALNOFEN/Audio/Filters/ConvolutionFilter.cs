/*
 * Runs each channel of an interleaved stream through a finite impulse response, using a circular
 * history per channel. Read filters input frames as they arrive; once the input gives fewer frames
 * than asked for, it marks the input as ended and feeds zeros to flush a tail of
 * coefficients-length-minus-one frames. Reset rewinds the input and clears the history so the
 * output repeats from the start.
 */
using System;

namespace RALNOFEN.Audio.Filters
{
    /// <summary>
    /// Convolves each channel with a finite impulse response; the output runs on for the response's length after the input ends.
    /// </summary>
    public class ConvolutionFilter : SimpleFilter
    {
        private readonly float[] coefficients;
        private readonly float[][] history;
        private float[] buffer = new float[0];
        private int historyIndex;
        private int tailFramesLeft;
        private bool inputEnded;

        public ConvolutionFilter(IBGCStream stream, float[] coefficients)
            : base(stream)
        {
            if (coefficients == null || coefficients.Length == 0)
            {
                throw new ArgumentException("A convolution needs at least one coefficient.", nameof(coefficients));
            }

            // The coefficients are copied so that later changes to the caller's array do not alter
            // the filter.
            this.coefficients = (float[])coefficients.Clone();
            history = new float[stream.Channels][];
            for (int c = 0; c < history.Length; c++)
            {
                history[c] = new float[coefficients.Length];
            }

            ResetState();
        }

        /// <summary>
        /// For example, 1000 input frames with 64 coefficients give 1000 + 63 = 1063 output frames.
        /// </summary>
        public override int ChannelSamples =>
            stream.ChannelSamples == Infinite ? Infinite : stream.ChannelSamples + coefficients.Length - 1;

        public override int Read(float[] data, int offset, int count)
        {
            int channels = Channels;
            int frames = count / channels;
            int written = 0;
            if (!inputEnded)
            {
                if (buffer.Length < frames * channels)
                {
                    buffer = new float[frames * channels];
                }

                int readFrames = stream.Read(buffer, 0, frames * channels) / channels;
                for (int i = 0; i < readFrames; i++)
                {
                    Push(buffer, i * channels, data, offset + written);
                    written += channels;
                }

                // A short read is taken as the end of the input, which is not read again until
                // Reset.
                if (readFrames < frames)
                {
                    inputEnded = true;
                }
            }

            while (inputEnded && written < frames * channels && tailFramesLeft > 0)
            {
                Push(null, 0, data, offset + written);
                written += channels;
                tailFramesLeft--;
            }

            return written;
        }

        private void Push(float[] input, int inputIndex, float[] output, int outputIndex)
        {
            int length = coefficients.Length;
            for (int c = 0; c < history.Length; c++)
            {
                float[] h = history[c];
                // historyIndex marks the newest slot; the inner loop walks backward from it,
                // wrapping at 0, so coefficient k meets the input from k frames ago.
                h[historyIndex] = input == null ? 0f : input[inputIndex + c];
                double sum = 0.0;
                int index = historyIndex;
                for (int k = 0; k < length; k++)
                {
                    sum += coefficients[k] * h[index];
                    index = index == 0 ? length - 1 : index - 1;
                }

                output[outputIndex + c] = (float)sum;
            }

            // The slot index is shared by all channels, so it advances once per frame, after every
            // channel is done.
            historyIndex = (historyIndex + 1) % length;
        }

        public override void Reset()
        {
            stream.Reset();
            ResetState();
        }

        private void ResetState()
        {
            foreach (float[] h in history)
            {
                Array.Clear(h, 0, h.Length);
            }

            historyIndex = 0;
            tailFramesLeft = coefficients.Length - 1;
            inputEnded = false;
        }
    }
}
