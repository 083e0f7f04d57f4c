using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace Rain
{
	/// <summary>
	/// The main form of the application.
	/// </summary>
	public class Main : System.Windows.Forms.Form
	{
		// Variables in order to avoid many parameter passations.
		static int 		BITMAP_WIDTH 			= 0;
		static int		BITMAP_HEIGHT 			= 0;
		static int		BITS					= 4;	// 32 Bits per pixel

		// Animation interval
		static int		ANIMATION_INTERVAL		= 15;

		// Caching
		static int 		CurrentHeightBuffer 	= 0;
		static int 		NewHeightBuffer 		= 0;
			
		// Animation manager
		static bool		Animating 				= false;


		private System.ComponentModel.Container components;

		// Original image (in memory)
		private Bitmap 		pOriginalImage;

		// Random class
		private Random 		pRandom;

		// Heights buffer (old and new)
		static int[,,] 		pWaveHeight;

		// Original PictureBox image loaded in memory
		static byte[] 		pTextureBits;

		// Water drop data
		static DropData[]	drops;

		private System.Timers.Timer 	pAnimationTimer;

		private System.Windows.Forms.PictureBox pbImage;

		private System.Timers.Timer pRainDropsTimer;
		
		/// <summary>
		/// Creates a new instance of the form.
		/// </summary>
		public Main()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Builds the form's controls.
		/// </summary>
		private void InitializeComponent() 
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
			this.pbImage = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pbImage)).BeginInit();
			this.SuspendLayout();
			// 
			// pbImage
			// 
			this.pbImage.BackColor = System.Drawing.Color.Transparent;
			this.pbImage.Image = ((System.Drawing.Image)(resources.GetObject("pbImage.Image")));
			this.pbImage.Location = new System.Drawing.Point(8, 5);
			this.pbImage.Name = "pbImage";
			this.pbImage.Size = new System.Drawing.Size(449, 197);
			this.pbImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pbImage.TabIndex = 0;
			this.pbImage.TabStop = false;
			this.pbImage.Visible = false;
			// 
			// Main
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.ClientSize = new System.Drawing.Size(480, 213);
			this.ControlBox = false;
			this.Controls.Add(this.pbImage);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Main";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MainPaint);
			this.Click += new System.EventHandler(this.Main_Click);
			this.Load += new System.EventHandler(this.MainLoad);
			((System.ComponentModel.ISupportInitialize)(this.pbImage)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Once the form is loaded.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="e">Event arguments.</param>
		private void MainLoad(object sender, System.EventArgs e)
		{
			Initialize();
		}

		/// <summary>
		/// Initializes the form.
		/// </summary>
		private void Initialize() 
		{
			System.Drawing.Rectangle desktopRect = System.Windows.Forms.Screen.PrimaryScreen.Bounds;

			// Move the window to the top right corner, where CenterScreen would move it back
			this.StartPosition = FormStartPosition.Manual;
			this.Left  = desktopRect.Width  - this.Width;
			this.Top   = 0;

			this.DoubleBuffered = true;

			CheckForIllegalCrossThreadCalls = false;

			// Construct the form
			BITMAP_WIDTH = pbImage.Image.Width;
			BITMAP_HEIGHT =  pbImage.Image.Height;

			// The window is sized to the picture itself, since font scaling may have resized the
			// AutoSize PictureBox.
			this.Width  = BITMAP_WIDTH;
			this.Height = BITMAP_HEIGHT;

			
			// Construct the heights buffer
			pWaveHeight = new int [BITMAP_WIDTH, BITMAP_HEIGHT, 2];

			// Construct the textures buffer
			pTextureBits = new byte [BITS * BITMAP_WIDTH * BITMAP_HEIGHT];			

			// Create a copy of the original image to be manipulate
			pOriginalImage = new Bitmap((System.Drawing.Bitmap)pbImage.Image.Clone());

			Rectangle rect = new Rectangle(0,0,pOriginalImage.Width, pOriginalImage.Height);

			// Copy the original image into the texture bitmap.
			BitmapData Bits = pOriginalImage.LockBits(rect, ImageLockMode.ReadOnly, pOriginalImage.PixelFormat);

			// The image must be 32 bits per pixel with rows of exactly 4 * width bytes, so the
			// copy fills the texture buffer with no padding.
			System.Runtime.InteropServices.Marshal.Copy (Bits.Scan0, pTextureBits, 0, pTextureBits.Length);
			pOriginalImage.UnlockBits(Bits);
			
			// Construct the randomize class
			pRandom = new Random();			

			// Create all water drops need it by any rain animation.
			CreateWaterDrops();

			// Create the animation timer
			pAnimationTimer = new System.Timers.Timer(ANIMATION_INTERVAL);
			pAnimationTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.AnimationTimer_Elapsed);
			pAnimationTimer.SynchronizingObject = this;
			pAnimationTimer.Enabled = true;

			// Create the timer for the rain drops
			pRainDropsTimer = new System.Timers.Timer(100);
			pRainDropsTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.RainDrops_Elapsed);
			pRainDropsTimer.SynchronizingObject = this;
			pRainDropsTimer.Enabled = true;

			pAnimationTimer.Start();
			pRainDropsTimer.Start();
		}

		private void AnimationTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Stopping the timer while painting keeps Elapsed calls from overlapping on the shared
			// buffers.
			pAnimationTimer.Stop();
			PaintWater();
			pAnimationTimer.Start();
		}

		/// <summary>
		/// The form needs to be painted.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="e">Event arguments.</param>
		private void MainPaint(object sender, PaintEventArgs e)
		{
			this.SuspendLayout();

			// The untouched picture is drawn first and the rippled copy over it. Pixels the
			// rippled copy leaves at zero show the picture beneath, but only if the format has an
			// alpha channel.
			e.Graphics.DrawImage(pbImage.Image, 0, 0, pOriginalImage.Width, pOriginalImage.Height);
			e.Graphics.DrawImage(pOriginalImage, 0, 0, pOriginalImage.Width, pOriginalImage.Height);

			this.ResumeLayout();
		}


		private void DrawRainDrop(int x, int y, int radius, int height)
		{
			int xx, yy;
			int distance = 0;

			// Scaling by pi/radius makes the cosine run from height at the centre to -height at
			// the rim.
			float pi_radius = (float)Math.PI / radius;

			// Apply a radial function around the point.
			for (xx = -radius; xx <= radius; xx++)
			{
				for (yy = -radius; yy <= radius; yy++)
				{
					int xBuff = x+xx;
					int yBuff = y+yy;

					// The last row and column are never struck, and the wave loop never updates
					// the border either.
					if ( xBuff >= 0 && xBuff < BITMAP_WIDTH-1 && yBuff >= 0 && yBuff < BITMAP_HEIGHT-1 )
					{
						distance = (int) Math.Sqrt(xx*xx + yy*yy);

						if ( distance <= radius )
							pWaveHeight[xBuff, yBuff, CurrentHeightBuffer] = (int)(height * Math.Cos((double)distance * pi_radius));
					}
				}
			}
		}

		private void RainDrops_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			pRainDropsTimer.Stop();

			int i;
			// Example: a 480 + 213 size gives 3, so each tick strikes 0 to 2 drops and the next
			// tick comes in 1 to 45 ms. A size below 200 gives 0, so no drops fall and the
			// interval becomes 1 ms.
			int DropsNumber = (int) (0.005 * (BITMAP_WIDTH+BITMAP_HEIGHT));
			int r = pRandom.Next(DropsNumber);

			for ( i = 0; i < r; ++i )
			{
				int z = pRandom.Next(drops.Length);

				DrawRainDrop(drops[z].x, drops[z].y, drops[z].radius, drops[z].height);
			}

			pRainDropsTimer.Interval = pRandom.Next(DropsNumber * 15) + 1;
			pRainDropsTimer.Start();
		}

		/// <summary>
		/// Paints the water.
		/// </summary>
		private void PaintWater() 
		{
			int x,y,offset_x,offset_y;
			
			// A fresh zeroed buffer every frame means only pixels with a nonzero offset are
			// written.
			Byte[] NewBitmap = new byte[BITS * BITMAP_WIDTH * BITMAP_HEIGHT];
			BitmapData TextureBits = null;

			// The two height buffers alternate between 0 and 1. The swap at the end of the frame
			// must come after the whole grid is computed.
			NewHeightBuffer = (CurrentHeightBuffer+1) % 2;


			// Calculate the wave motion using the eight surrounding neighbours.
			for ( x = 1; x < BITMAP_WIDTH-1; x++ )
			{
				for ( y = 1; y < BITMAP_HEIGHT-1; y++ )
				{
					// The new height is a quarter of the sum of the eight neighbours in the
					// current buffer, minus this cell's value in the new buffer, which still holds
					// the height from two frames ago. Example: neighbours summing to 400 and an
					// old value of 30 give 100 - 30 = 70. The next step then removes 1/32 of that
					// value (70 >> 5 = 2, leaving 68) so the waves fade.
					pWaveHeight[x, y, NewHeightBuffer] = ((pWaveHeight[x-1, y, CurrentHeightBuffer] +
						pWaveHeight[x-1, y-1, CurrentHeightBuffer] +
						pWaveHeight[x, y-1, CurrentHeightBuffer] +
						pWaveHeight[x+1, y-1, CurrentHeightBuffer] +
						pWaveHeight[x+1, y, CurrentHeightBuffer] +
						pWaveHeight[x+1, y+1, CurrentHeightBuffer] +
						pWaveHeight[x, y+1, CurrentHeightBuffer] +
						pWaveHeight[x-1, y+1, CurrentHeightBuffer])
						>>2) - pWaveHeight[x, y, NewHeightBuffer];


					// Scale the value
					if ( pWaveHeight[x, y, NewHeightBuffer] != 0 ) 
						pWaveHeight[x, y, NewHeightBuffer] -= pWaveHeight[x, y, NewHeightBuffer]>>5;


					// Subtraction binds tighter than the shift, so the slope is divided by 16 as a
					// whole. Example: heights 64 and 0 give a 4 pixel offset.
					offset_x = pWaveHeight[x-1, y, NewHeightBuffer] - pWaveHeight[x+1, y, NewHeightBuffer] >> BITS;
					offset_y = pWaveHeight[x, y-1, NewHeightBuffer] - pWaveHeight[x, y+1, NewHeightBuffer] >> BITS;

					// Do nothing for the point, there's no offset
					if ( offset_x == 0 && offset_y == 0 )

						continue;
					
					// Check if this point exceeds the maximal values
					if ( x + offset_x < 0 )
						offset_x = -x;

					// The clamp keeps the source pixel inside the bitmap, at most on the last
					// column; the next check does the same for the last row.
					if ( x + offset_x >= BITMAP_WIDTH - 1 )
						offset_x = BITMAP_WIDTH - x - 1;

					if ( y + offset_y < 0 )
						offset_y = -y;

					if ( y + offset_y >= BITMAP_HEIGHT - 1 )
						offset_y = BITMAP_HEIGHT - y - 1;

					// Copy the displaced pixel.
					Array.Copy(pTextureBits, BITS * (x + offset_x + (y + offset_y) * BITMAP_WIDTH), NewBitmap, BITS * (x + y * BITMAP_WIDTH), BITS);
				}
			}
			
			Rectangle rect = new Rectangle(0,0,BITMAP_WIDTH,BITMAP_HEIGHT);

			// Save the final image
			TextureBits = pOriginalImage.LockBits(rect, ImageLockMode.WriteOnly, pOriginalImage.PixelFormat);
			
			IntPtr offset = TextureBits.Scan0;

			System.Runtime.InteropServices.Marshal.Copy(NewBitmap, 0, offset, NewBitmap.Length);
			pOriginalImage.UnlockBits(TextureBits);

			// From here on the buffer just written becomes the current one.
			CurrentHeightBuffer = NewHeightBuffer;
						
			// Invalidate the form
			this.Invalidate();
			
		}

		/// <summary>
		/// Creates the water drops.
		/// </summary>
		private void CreateWaterDrops() 
		{
			int i;

			// This uses the form size, which was already set to the bitmap size. Example: 693 *
			// 0.0015 = 1, so Next(4) yields 0 to 3 and every radius is raised to 4.
			int radiusUpperBound = (int)(0.0015 * (this.Width + this.Height));
			drops = new DropData [100];
			
			for ( i = 0; i < drops.Length; i++ )
			{
				int x = pRandom.Next(BITMAP_WIDTH);
				int y = pRandom.Next(BITMAP_HEIGHT);
				// Drop heights range from 0 to 399.
				int height = pRandom.Next(400);
				int radius = pRandom.Next(radiusUpperBound*4);

				if ( radius < 4 ) 
					radius = 4;

				drops[i].x			= x;
				drops[i].y			= y;
				drops[i].radius		= radius;
				drops[i].height		= height;
			}
		}

		/// <summary>
		/// On click, close the form.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="e">Event arguments.</param>
		private void Main_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Clean the resources used.
		/// </summary>
		/// <param name="disposing">Boolean value.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	}
	
	/// <summary>
	/// Structure that holds drops information.
	/// </summary>
	public struct DropData
	{
		/// <summary>
		/// X coordinate of the drop.
		/// </summary>
		public int x;

		/// <summary>
		/// Y coordinate of the drop.
		/// </summary>
		public int y;

		/// <summary>
		/// Radius of the drop.
		/// </summary>
		public int radius;

		/// <summary>
		/// Height of the drop.
		/// </summary>
		public int height;	
	}
}
