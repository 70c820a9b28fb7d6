/*
 * Generates an eight-character code from a cryptographic random source, draws it as a warped
 * Tahoma glyph path into a bitmap, scatters random black pixels over the bitmap and shows the
 * result in fCaptchaImage. The constructor seeds a separate non-cryptographic Random, which only
 * the noise uses, and then builds the first code. The refresh, read-aloud, response-check and
 * clear handlers all share fCaptchaValue. A refresh therefore changes both what is spoken and what
 * later responses are compared against.
 */
using Bookshelf.Base;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bookshelf.Shell.Controls
{
    /// <summary>
    /// Interaction logic for CaptchaControl.xaml
    /// </summary>
    public partial class CaptchaControl : UserControl
    {    
        private readonly WTextToSpeech fTTS;    
        private Random fRandom;
        private static readonly RandomNumberGenerator fSecureRandom = RandomNumberGenerator.Create();
        /// <summary>
        /// 32 characters: the letters without l and o, plus the digits 2 to 9. Because 256 is a
        /// multiple of 32, the byte modulo in RandomString picks each one equally often.
        /// </summary>
        private const string chars = "abcdefghijkmnpqrstuvwxyz23456789";
        private Bitmap img;
        private string fCaptchaValue;

        public delegate void CaptchaEventHandler(object sender, bool isResponseCorrect);
        public event CaptchaEventHandler ResponseChanged;

        public CaptchaControl()
        {            
            InitializeComponent();

            fTTS = new WTextToSpeech();            

            var p = Mouse.GetPosition(this);
            // Casting Ticks to int keeps only the low bits. The squared distance of the mouse from
            // the control's origin is added so two controls built in the same tick can get
            // different seeds.
            fRandom = new Random((int)DateTime.Now.Ticks + (int)Math.Round(p.X * p.X + p.Y * p.Y));
            GenerateNewCaptcha();            
        }

        public void GenerateNewCaptcha()
        {
            fCaptchaValue = RandomString(8);

            var path = JalreRio.Core.TextWarping.BezierWarp(fCaptchaValue, new FontFamily("Tahoma"), System.Drawing.FontStyle.Regular, 18, StringFormat.GenericDefault, 300, 100);

            var matrix = new System.Drawing.Drawing2D.Matrix();
            matrix.Translate(-15, 25);
            path.Transform(matrix);

            // The bitmap size is the path's extent plus a 50-unit margin; for example, a path
            // spanning 200 by 40 gives a 250 by 90 bitmap.
            var width = (int)(path.PathPoints.Max(point => point.X) - path.PathPoints.Min(point => point.X) + 50);
            var height = (int)(path.PathPoints.Max(point => point.Y) - path.PathPoints.Min(point => point.Y) + 50);
            img = new Bitmap(width, height);

            Graphics.FromImage(img).FillPath(Brushes.Black, path);

            CreateNoise(ref img);            

            fCaptchaImage.Source = JalreRio.Core.ImageConvert.BitmapToBitmapSource(img);
        }

        private void CreateNoise(ref Bitmap inImage)
        {
            for (var x = 0; x < inImage.Width; x++)
            {
                for (var y = 0; y < inImage.Height; y++)
                {
                    // Next(0, 100) yields 0 to 99, so only 91 to 99 pass, blackening about 9
                    // percent of all pixels, including the text area.
                    if (fRandom.Next(0, 100) > 90)
                    {
                        inImage.SetPixel(x, y, System.Drawing.Color.Black);
                    }
                }
            }
        }

        private string RandomString(int length)
        {
            var bytes = new byte[length];
            fSecureRandom.GetBytes(bytes);
            // Each secure byte picks a character by remainder, for example byte 37 gives chars[5],
            // which is 'f'.
            return new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
        }

        private void Refresh(object sender, RoutedEventArgs args)
        {
            GenerateNewCaptcha();
        }

        private void ReadCaptcha(object sender, RoutedEventArgs args)
        {
            if (fTTS != null)
            {
                var buffer = string.Empty;

                foreach (var c in fCaptchaValue)
                {
                    // Spacing the characters makes the speech engine read them one by one; for
                    // example "a3k" becomes "a 3 k ".
                    buffer += c + " ";
                }
                
                fTTS.Speak(buffer);
            }
        }

        private void UpdateResponse(object sender, RoutedEventArgs args)
        {
            if (ResponseChanged != null)
            {
                // The comparison ignores case, so "AB3K" matches a code of "ab3k". Subscribers
                // learn the result on every call, not just when it changes.
                ResponseChanged(this, fCaptchaValue.Equals(fResponse.Text, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        private void ClearResponse(object sender, RoutedEventArgs args)
        {
            fResponse.Text = string.Empty;
        }
    }    
}
