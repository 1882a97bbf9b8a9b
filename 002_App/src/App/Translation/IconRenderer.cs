/*
 * Renders one command's toolbar icon as a size-by-size WPF image. RenderIcon creates a transparent
 * 32-bit ARGB bitmap, turns on anti-aliasing, and hands the Graphics to one Draw method chosen by
 * the ToolCommand value. It then converts the bitmap to a BitmapSource through a GDI bitmap
 * handle. Every Draw method lays out its shapes on a 32-unit grid and multiplies each coordinate
 * by size/32, so the same picture fills any requested size. RoundedRect is the shared helper that
 * builds the rounded panels and bars. No state survives a call: each call creates and disposes its
 * own bitmap, brushes, pens, fonts, paths and string formats.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using App.Sorting;

namespace App.Translation
{
	/// <summary>
	/// Stateless static class whose only entry point is RenderIcon; the Draw methods and
	/// RoundedRect exist only to serve it.
	/// </summary>
	internal static class IconRenderer
	{
		/// <summary>
		/// Native GDI call that releases the handle created by Bitmap.GetHbitmap; without it each
		/// rendered icon would leave one GDI object behind.
		/// </summary>
		[DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
		private static extern bool DeleteObject(IntPtr handle);

		/// <summary>
		/// Returns a square image exactly size pixels on each side for the given command. Commands
		/// with no case of their own get the Family picture, so the method always returns an image.
		/// Each call renders afresh, so callers that want to reuse an icon must keep the result
		/// themselves.
		/// </summary>
		public static System.Windows.Media.ImageSource RenderIcon(int size, ToolCommand command)
		{
			// Format32bppArgb keeps an alpha channel, so the area outside the drawn shapes can
			// stay transparent.
			using (Bitmap bitmap = new Bitmap(size, size, PixelFormat.Format32bppArgb))
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					// These three settings smooth the edges of fractional coordinates such as
					// 6.5*scale. Without them, small icons would show jagged diagonals and arcs.
					graphics.SmoothingMode = SmoothingMode.AntiAlias;
					graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
					graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
					// Clearing to transparent makes every pixel that no shape touches fully
					// transparent, so the ribbon background shows through around the rounded
					// corners.
					graphics.Clear(Color.Transparent);
					switch (command)
					{
					case ToolCommand.About:
						IconRenderer.DrawAbout(graphics, size);
						break;
					case ToolCommand.License:
						IconRenderer.DrawLicense(graphics, size);
						break;
					case ToolCommand.Family:
						IconRenderer.DrawFamily(graphics, size);
						break;
					case ToolCommand.ViewFilter:
						IconRenderer.DrawViewFilter(graphics, size);
						break;
					case ToolCommand.Duplicate:
						IconRenderer.DrawDuplicate(graphics, size);
						break;
					case ToolCommand.ResetView:
						IconRenderer.DrawResetView(graphics, size);
						break;
					case ToolCommand.EndJoin:
						IconRenderer.DrawEndJoin(graphics, size);
						break;
					// AutoTypeMark and AutoNumbering fall through to the same case, so both
					// commands show the same numbering picture.
					case ToolCommand.AutoTypeMark:
					case ToolCommand.AutoNumbering:
						IconRenderer.DrawNumbering(graphics, size);
						break;
					case ToolCommand.BatchRename:
						IconRenderer.DrawBatchRename(graphics, size);
						break;
					case ToolCommand.AutoJoin:
						IconRenderer.DrawAutoJoin(graphics, size);
						break;
					case ToolCommand.AutoUnjoin:
						IconRenderer.DrawAutoUnjoin(graphics, size);
						break;
					case ToolCommand.Elevation:
						IconRenderer.DrawElevation(graphics, size);
						break;
					case ToolCommand.Translate:
						IconRenderer.DrawTranslate(graphics, size);
						break;
					case ToolCommand.AutoWall:
						IconRenderer.DrawAutoWall(graphics, size);
						break;
					case ToolCommand.PurgeParams:
						IconRenderer.DrawPurgeParams(graphics, size);
						break;
					case ToolCommand.FloorSplit:
						IconRenderer.DrawFloorSplit(graphics, size);
						break;
					// Any other command value, including values added to ToolCommand later, draws
					// the Family picture instead of throwing.
					default:
						IconRenderer.DrawFamily(graphics, size);
						break;
					}
				}
				// The Graphics is disposed before this point, so all drawing has been issued
				// before the handle is taken. The handle belongs to this method and must be
				// deleted here.
				IntPtr hbitmap = bitmap.GetHbitmap();
				try
				{
					// The null palette and empty source rect convert the whole bitmap. The size
					// options ask WPF for a size-by-size result, matching the bitmap one-to-one.
					return Imaging.CreateBitmapSourceFromHBitmap(hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(size, size));
				}
				finally
				{
					// Runs whether or not the conversion throws, so the GDI handle is released on
					// both paths.
					IconRenderer.DeleteObject(hbitmap);
				}
			}
		}

		/// <summary>
		/// Draws a rounded square badge holding a dark disc with a ringed outline, a dot, and a
		/// short rounded bar below it. The factor scale maps the 32-unit design grid to pixels:
		/// at size 16 it is 0.5, at size 32 it is 1.
		/// </summary>
		private static void DrawAbout(Graphics graphics, int size)
		{
			float scale = size / 32f;
			using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(2, 132, 199)))
			{
				using (SolidBrush solidBrush2 = new SolidBrush(Color.FromArgb(12, 74, 110)))
				{
					using (SolidBrush solidBrush3 = new SolidBrush(Color.White))
					{
						// The Math.Max floor keeps outlines at least one pixel wide. At size 16,
						// 1.2*0.5 gives 0.6, which is raised to 1; at size 64 the width is 2.4.
						using (Pen pen = new Pen(Color.FromArgb(7, 89, 133), Math.Max(1f, 1.2f * scale)))
						{
							using (Pen pen2 = new Pen(Color.FromArgb(186, 230, 253), Math.Max(1f, 1.4f * scale)))
							{
								// The badge is inset 2 units on every side, from 2 to 30, leaving
								// room for the outline stroke so it isn't clipped at the bitmap
								// edge.
								using GraphicsPath graphicsPath = IconRenderer.RoundedRect(2f * scale, 2f * scale, 28f * scale, 28f * scale, 6f * scale);
								graphics.FillPath(solidBrush, graphicsPath);
								graphics.DrawPath(pen, graphicsPath);
								// The disc spans 6.5 to 25.5, so its center is (16,16), the middle
								// of the grid. The dot and bar below are both 4 units wide
								// starting at x=14, which centers them on x=16 as well.
								graphics.FillEllipse(solidBrush2, 6.5f * scale, 6.5f * scale, 19f * scale, 19f * scale);
								graphics.DrawEllipse(pen2, 6.5f * scale, 6.5f * scale, 19f * scale, 19f * scale);
								graphics.FillEllipse(solidBrush3, 14f * scale, 9.5f * scale, 4f * scale, 4f * scale);
								using GraphicsPath graphicsPath2 = IconRenderer.RoundedRect(14f * scale, 15f * scale, 4f * scale, 8.5f * scale, 1.5f * scale);
								graphics.FillPath(solidBrush3, graphicsPath2);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws a rounded square badge with a key made of a ring head and a shaft with two teeth.
		/// A circular seal with a check mark sits over the key's lower right end. Shapes are
		/// painted in order, so later ones cover earlier ones.
		/// </summary>
		private static void DrawLicense(Graphics graphics, int size)
		{
			float scale = size / 32f;
			using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(245, 158, 11)))
			{
				using (Pen pen = new Pen(Color.FromArgb(180, 83, 9), Math.Max(1f, 1.2f * scale)))
				{
					// The shaft pen has a floor of 2 pixels, higher than the outline pen, so the
					// key still reads as a solid bar at small sizes.
					using (Pen pen2 = new Pen(Color.White, Math.Max(2f, 2.8f * scale)))
					{
						using (SolidBrush solidBrush2 = new SolidBrush(Color.FromArgb(254, 243, 199)))
						{
							using (SolidBrush solidBrush3 = new SolidBrush(Color.FromArgb(217, 119, 6)))
							{
								using (SolidBrush solidBrush4 = new SolidBrush(Color.FromArgb(16, 185, 129)))
								{
									using (Pen pen3 = new Pen(Color.White, Math.Max(1.2f, 1.8f * scale)))
									{
										using GraphicsPath graphicsPath = IconRenderer.RoundedRect(2f * scale, 2f * scale, 28f * scale, 28f * scale, 6f * scale);
										graphics.FillPath(solidBrush, graphicsPath);
										graphics.DrawPath(pen, graphicsPath);
										graphics.FillEllipse(solidBrush2, 6f * scale, 6f * scale, 11f * scale, 11f * scale);
										graphics.DrawEllipse(pen, 6f * scale, 6f * scale, 11f * scale, 11f * scale);
										graphics.FillEllipse(solidBrush3, 9.5f * scale, 9.5f * scale, 4f * scale, 4f * scale);
										// Caps must be set before the DrawLine calls; a pen's
										// properties only affect strokes drawn after they change.
										pen2.StartCap = LineCap.Round;
										pen2.EndCap = LineCap.Round;
										// The shaft runs diagonally from (15,15) to (24,24). The
										// two shorter strokes start on that diagonal and go up and
										// to the right, forming the teeth.
										graphics.DrawLine(pen2, 15f * scale, 15f * scale, 24f * scale, 24f * scale);
										graphics.DrawLine(pen2, 20f * scale, 20f * scale, 23f * scale, 17f * scale);
										graphics.DrawLine(pen2, 23f * scale, 23f * scale, 25.5f * scale, 20.5f * scale);
										// The seal is drawn after the shaft so it covers the
										// shaft's end. Its center is 17.5 + 11.5/2 = 23.25 on both
										// axes.
										graphics.FillEllipse(solidBrush4, 17.5f * scale, 17.5f * scale, 11.5f * scale, 11.5f * scale);
										graphics.DrawEllipse(pen, 17.5f * scale, 17.5f * scale, 11.5f * scale, 11.5f * scale);
										// The two check strokes share the point (22.5,26), forming
										// a V that leans right inside the seal.
										graphics.DrawLine(pen3, 20f * scale, 23.5f * scale, 22.5f * scale, 26f * scale);
										graphics.DrawLine(pen3, 22.5f * scale, 26f * scale, 26.5f * scale, 20.5f * scale);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws an isometric box from three four-point faces, with a round badge holding a
		/// downward arrow in the lower right. Each face is filled and then outlined with the same
		/// pen, so the edges between faces stay crisp.
		/// </summary>
		private static void DrawFamily(Graphics graphics, int size)
		{
			float scale = size / 32f;
			using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(56, 189, 248)))
			{
				using (SolidBrush solidBrush2 = new SolidBrush(Color.FromArgb(2, 132, 199)))
				{
					using (SolidBrush solidBrush3 = new SolidBrush(Color.FromArgb(3, 105, 161)))
					{
						using (Pen pen = new Pen(Color.FromArgb(7, 89, 133), Math.Max(1f, 1.2f * scale)))
						{
							using (SolidBrush solidBrush4 = new SolidBrush(Color.FromArgb(16, 185, 129)))
							{
								using (Pen pen2 = new Pen(Color.White, Math.Max(1.4f, 2f * scale)))
								{
									// The top face is a diamond with corners at (15,3), (25,8.5),
									// (15,14) and (5,8.5). The side faces below reuse its lower
									// two edges exactly, so the three faces meet with no gap or
									// overlap.
									PointF[] points = new PointF[]
									{
										new PointF(15f * scale, 3f * scale),
										new PointF(25f * scale, 8.5f * scale),
										new PointF(15f * scale, 14f * scale),
										new PointF(5f * scale, 8.5f * scale)
									};
									graphics.FillPolygon(solidBrush, points);
									graphics.DrawPolygon(pen, points);
									PointF[] points2 = new PointF[]
									{
										new PointF(5f * scale, 8.5f * scale),
										new PointF(15f * scale, 14f * scale),
										new PointF(15f * scale, 25f * scale),
										new PointF(5f * scale, 19.5f * scale)
									};
									graphics.FillPolygon(solidBrush2, points2);
									graphics.DrawPolygon(pen, points2);
									PointF[] points3 = new PointF[]
									{
										new PointF(15f * scale, 14f * scale),
										new PointF(25f * scale, 8.5f * scale),
										new PointF(25f * scale, 19.5f * scale),
										new PointF(15f * scale, 25f * scale)
									};
									graphics.FillPolygon(solidBrush3, points3);
									graphics.DrawPolygon(pen, points3);
									// The badge spans 17 to 29.5, so its center is at 23.25 on
									// both axes. The arrow below is built around that x.
									graphics.FillEllipse(solidBrush4, 17f * scale, 17f * scale, 12.5f * scale, 12.5f * scale);
									graphics.DrawEllipse(pen, 17f * scale, 17f * scale, 12.5f * scale, 12.5f * scale);
									pen2.StartCap = LineCap.Round;
									pen2.EndCap = LineCap.Round;
									// The vertical stroke lies on the badge's center line,
									// x=23.25. The two diagonals both end at its lower end
									// (23.25,26.5), forming the arrowhead.
									graphics.DrawLine(pen2, 23.25f * scale, 20f * scale, 23.25f * scale, 26.5f * scale);
									graphics.DrawLine(pen2, 20.5f * scale, 24f * scale, 23.25f * scale, 26.5f * scale);
									graphics.DrawLine(pen2, 26f * scale, 24f * scale, 23.25f * scale, 26.5f * scale);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws two stacked sheets, with three colored lines of decreasing length on the front
		/// sheet. A funnel overlaps the right edge of the sheets.
		/// </summary>
		private static void DrawViewFilter(Graphics graphics, int size)
		{
			float scale = size / 32f;
			using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(51, 65, 85)))
			{
				using (SolidBrush solidBrush2 = new SolidBrush(Color.FromArgb(15, 23, 42)))
				{
					using (SolidBrush solidBrush3 = new SolidBrush(Color.FromArgb(245, 158, 11)))
					{
						using (Pen pen = new Pen(Color.FromArgb(30, 41, 59), Math.Max(1f, 1.2f * scale)))
						{
							using (Pen pen2 = new Pen(Color.FromArgb(56, 189, 248), Math.Max(1f, 1.6f * scale)))
							{
								using (Pen pen3 = new Pen(Color.FromArgb(52, 211, 153), Math.Max(1f, 1.6f * scale)))
								{
									using (Pen pen4 = new Pen(Color.FromArgb(251, 146, 60), Math.Max(1f, 1.6f * scale)))
									{
										using GraphicsPath graphicsPath = IconRenderer.RoundedRect(3f * scale, 3f * scale, 20f * scale, 24f * scale, 3f * scale);
										graphics.FillPath(solidBrush, graphicsPath);
										graphics.DrawPath(pen, graphicsPath);
										// The front sheet is offset 3 units right and down from
										// the back sheet. Being drawn second, it covers most of
										// the back one, leaving an L-shaped rim visible.
										using GraphicsPath graphicsPath2 = IconRenderer.RoundedRect(6f * scale, 6f * scale, 20f * scale, 22f * scale, 3f * scale);
										graphics.FillPath(solidBrush2, graphicsPath2);
										graphics.DrawPath(pen, graphicsPath2);
										// The three lines are 5 units apart vertically at y=11, 16
										// and 21. They end at 18, 16 and 14, so each is 2 units
										// shorter than the one above.
										graphics.DrawLine(pen2, 9f * scale, 11f * scale, 18f * scale, 11f * scale);
										graphics.DrawLine(pen3, 9f * scale, 16f * scale, 16f * scale, 16f * scale);
										graphics.DrawLine(pen4, 9f * scale, 21f * scale, 14f * scale, 21f * scale);
										// The funnel's six points trace a wide top from x=17 to
										// x=29 that narrows to a stem between x=21 and x=25,
										// ending at y=27. It is drawn last so it lies over the
										// sheets.
										PointF[] points = new PointF[]
										{
											new PointF(17f * scale, 9f * scale),
											new PointF(29f * scale, 9f * scale),
											new PointF(25f * scale, 17f * scale),
											new PointF(25f * scale, 25f * scale),
											new PointF(21f * scale, 27f * scale),
											new PointF(21f * scale, 17f * scale)
										};
										graphics.FillPolygon(solidBrush3, points);
										graphics.DrawPolygon(pen, points);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws a back document with two lines, a front document offset over it, and a plus sign
		/// in a round badge at the lower right.
		/// </summary>
		private static void DrawDuplicate(Graphics graphics, int size)
		{
			float scale = size / 32f;
			using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(37, 99, 235)))
			{
				using (SolidBrush solidBrush2 = new SolidBrush(Color.White))
				{
					using (SolidBrush solidBrush3 = new SolidBrush(Color.FromArgb(15, 23, 42)))
					{
						using (Pen pen = new Pen(Color.FromArgb(30, 41, 59), Math.Max(1f, 1.2f * scale)))
						{
							using (Pen pen2 = new Pen(Color.FromArgb(147, 197, 253), Math.Max(1f, 1.2f * scale)))
							{
								using (Pen pen3 = new Pen(Color.FromArgb(203, 213, 225), Math.Max(1f, 1.2f * scale)))
								{
									using (SolidBrush solidBrush4 = new SolidBrush(Color.FromArgb(16, 185, 129)))
									{
										using (Pen pen4 = new Pen(Color.White, Math.Max(1.4f, 2.2f * scale)))
										{
											using GraphicsPath graphicsPath = IconRenderer.RoundedRect(3f * scale, 3f * scale, 18f * scale, 22f * scale, 3f * scale);
											graphics.FillPath(solidBrush, graphicsPath);
											graphics.DrawPath(pen, graphicsPath);
											graphics.DrawLine(pen2, 6f * scale, 8f * scale, 18f * scale, 8f * scale);
											graphics.DrawLine(pen2, 6f * scale, 13f * scale, 15f * scale, 13f * scale);
											// The front document is offset 5 units right and 4
											// down from the back one and drawn after it, so it
											// hides most of the back sheet and its lines.
											using GraphicsPath graphicsPath2 = IconRenderer.RoundedRect(8f * scale, 7f * scale, 18f * scale, 22f * scale, 3f * scale);
											graphics.FillPath(solidBrush2, graphicsPath2);
											graphics.DrawPath(pen, graphicsPath2);
											// The header band is inset half a unit inside the
											// front sheet: x 8.5 with width 17 against 8 with
											// width 18. This keeps the band from painting over the
											// sheet's outline.
											graphics.FillRectangle(solidBrush3, 8.5f * scale, 7.5f * scale, 17f * scale, 5f * scale);
											graphics.DrawLine(pen3, 11f * scale, 16f * scale, 20f * scale, 16f * scale);
											graphics.DrawLine(pen3, 11f * scale, 20f * scale, 17f * scale, 20f * scale);
											// The badge spans 17 to 29.5, so its center is
											// (23.25,23.25). The plus strokes below each extend 3
											// units on either side of that center.
											graphics.FillEllipse(solidBrush4, 17f * scale, 17f * scale, 12.5f * scale, 12.5f * scale);
											graphics.DrawEllipse(pen, 17f * scale, 17f * scale, 12.5f * scale, 12.5f * scale);
											pen4.StartCap = LineCap.Round;
											pen4.EndCap = LineCap.Round;
											graphics.DrawLine(pen4, 23.25f * scale, 20.25f * scale, 23.25f * scale, 26.25f * scale);
											graphics.DrawLine(pen4, 20.25f * scale, 23.25f * scale, 26.25f * scale, 23.25f * scale);
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws a window frame with a title band and a light inner panel. The panel holds an
		/// almost full circular arrow made of an arc with a triangular head.
		/// </summary>
		private static void DrawResetView(Graphics graphics, int size)
		{
			float scale = size / 32f;
			using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(15, 23, 42)))
			{
				using (SolidBrush solidBrush2 = new SolidBrush(Color.FromArgb(51, 65, 85)))
				{
					using (SolidBrush solidBrush3 = new SolidBrush(Color.FromArgb(241, 245, 249)))
					{
						using (Pen pen = new Pen(Color.FromArgb(30, 41, 59), Math.Max(1f, 1.2f * scale)))
						{
							using (Pen pen2 = new Pen(Color.FromArgb(16, 185, 129), Math.Max(1.8f, 2.5f * scale)))
							{
								using (SolidBrush solidBrush4 = new SolidBrush(Color.FromArgb(16, 185, 129)))
								{
									using (new Pen(Color.FromArgb(239, 68, 68), Math.Max(1.2f, 1.6f * scale)))
									{
										using GraphicsPath graphicsPath = IconRenderer.RoundedRect(3f * scale, 3f * scale, 26f * scale, 24f * scale, 4f * scale);
										graphics.FillPath(solidBrush, graphicsPath);
										graphics.DrawPath(pen, graphicsPath);
										// The title band is inset half a unit from the frame on
										// the top and sides, so the frame's outline stays visible
										// around it.
										graphics.FillRectangle(solidBrush2, 3.5f * scale, 3.5f * scale, 25f * scale, 5.5f * scale);
										using GraphicsPath graphicsPath2 = IconRenderer.RoundedRect(5f * scale, 10.5f * scale, 22f * scale, 15f * scale, 2f * scale);
										graphics.FillPath(solidBrush3, graphicsPath2);
										// Only the start of the arc gets a round cap, because the
										// triangle drawn afterwards forms the arrow's other end.
										pen2.StartCap = LineCap.Round;
										// GDI+ measures angles clockwise from the positive x-axis.
										// The arc starts at 40 degrees, lower right of the center
										// (16,18), and sweeps 270 degrees clockwise to 310
										// degrees, upper right. This leaves a 90-degree gap on the
										// right where the arrowhead sits.
										graphics.DrawArc(pen2, 10f * scale, 12.5f * scale, 12f * scale, 11f * scale, 40f, 270f);
										PointF[] points = new PointF[]
										{
											new PointF(21.5f * scale, 13f * scale),
											new PointF(21.5f * scale, 18.5f * scale),
											new PointF(17f * scale, 15.5f * scale)
										};
										graphics.FillPolygon(solidBrush4, points);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws two crossing bars with a round badge at each end of the horizontal bar. The left
		/// badge holds a check mark and the right badge holds an X.
		/// </summary>
		private static void DrawEndJoin(Graphics graphics, int size)
		{
			float scale = size / 32f;
			using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(51, 65, 85)))
			{
				using (SolidBrush solidBrush2 = new SolidBrush(Color.FromArgb(2, 132, 199)))
				{
					using (Pen pen = new Pen(Color.FromArgb(15, 23, 42), Math.Max(1f, 1.2f * scale)))
					{
						using (SolidBrush solidBrush3 = new SolidBrush(Color.FromArgb(16, 185, 129)))
						{
							using (SolidBrush solidBrush4 = new SolidBrush(Color.FromArgb(239, 68, 68)))
							{
								using (Pen pen2 = new Pen(Color.White, Math.Max(1.2f, 1.8f * scale)))
								{
									using GraphicsPath graphicsPath = IconRenderer.RoundedRect(2f * scale, 12f * scale, 28f * scale, 8f * scale, 2f * scale);
									graphics.FillPath(solidBrush, graphicsPath);
									graphics.DrawPath(pen, graphicsPath);
									// The vertical bar is drawn after the horizontal one, so it
									// lies on top where they cross at the center.
									using GraphicsPath graphicsPath2 = IconRenderer.RoundedRect(12f * scale, 4f * scale, 8f * scale, 24f * scale, 2f * scale);
									graphics.FillPath(solidBrush2, graphicsPath2);
									graphics.DrawPath(pen, graphicsPath2);
									// The left badge spans 3 to 12 across and 10 to 19 down,
									// centered at (7.5,14.5). The two check strokes meet at
									// (7,16.5) just below that center.
									graphics.FillEllipse(solidBrush3, 3f * scale, 10f * scale, 9f * scale, 9f * scale);
									graphics.DrawEllipse(pen, 3f * scale, 10f * scale, 9f * scale, 9f * scale);
									graphics.DrawLine(pen2, 5.5f * scale, 14.5f * scale, 7f * scale, 16.5f * scale);
									graphics.DrawLine(pen2, 7f * scale, 16.5f * scale, 10f * scale, 12.5f * scale);
									// The right badge is centered at (24.5,14.5). The two X
									// strokes run corner to corner across a 4-unit square around
									// that point.
									graphics.FillEllipse(solidBrush4, 20f * scale, 10f * scale, 9f * scale, 9f * scale);
									graphics.DrawEllipse(pen, 20f * scale, 10f * scale, 9f * scale, 9f * scale);
									graphics.DrawLine(pen2, 22.5f * scale, 12.5f * scale, 26.5f * scale, 16.5f * scale);
									graphics.DrawLine(pen2, 26.5f * scale, 12.5f * scale, 22.5f * scale, 16.5f * scale);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws a rounded square with a small round marker in the top left and a large bold label
		/// in the upper area. A strip below holds a smaller second label. Both labels and the font
		/// family name come from UiStrings.
		/// </summary>
		private static void DrawNumbering(Graphics graphics, int size)
		{
			float scale = size / 32f;
			using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(15, 76, 129)))
			{
				using (SolidBrush solidBrush2 = new SolidBrush(Color.White))
				{
					using (SolidBrush solidBrush3 = new SolidBrush(Color.FromArgb(245, 158, 11)))
					{
						using (Pen pen = new Pen(Color.FromArgb(15, 23, 42), Math.Max(1f, 1.2f * scale)))
						{
							using (SolidBrush solidBrush4 = new SolidBrush(Color.FromArgb(16, 185, 129)))
							{
								using GraphicsPath graphicsPath = IconRenderer.RoundedRect(2f * scale, 2f * scale, 28f * scale, 28f * scale, 5f * scale);
								graphics.FillPath(solidBrush, graphicsPath);
								graphics.DrawPath(pen, graphicsPath);
								graphics.FillEllipse(solidBrush3, 5f * scale, 5f * scale, 5f * scale, 5f * scale);
								graphics.DrawEllipse(pen, 5f * scale, 5f * scale, 5f * scale, 5f * scale);
								// Center alignment on both axes places each label in the middle of
								// the rectangle passed to DrawString, whatever the string's
								// length.
								using StringFormat format = new StringFormat
								{
									Alignment = StringAlignment.Center,
									LineAlignment = StringAlignment.Center
								};
								// GraphicsUnit.Pixel makes the font size a pixel count, so it
								// follows scale like the shapes. At size 32 the size is 10.5
								// pixels. At size 16, 10.5*0.5 gives 5.25, which the floor raises
								// to 7.5, so the label then takes a larger share of the icon.
								using (Font font = new Font(Resources.UiStrings.ay(), Math.Max(7.5f, 10.5f * scale), FontStyle.Bold, GraphicsUnit.Pixel))
								{
									graphics.DrawString(Resources.UiStrings.Rw(), font, solidBrush2, new RectangleF(2f * scale, 6f * scale, 28f * scale, 14f * scale), format);
								}
								// The strip and the second label use the same rectangle, 4,20 with
								// size 24 by 8, so the text is centered inside the strip.
								using GraphicsPath graphicsPath2 = IconRenderer.RoundedRect(4f * scale, 20f * scale, 24f * scale, 8f * scale, 2f * scale);
								graphics.FillPath(solidBrush4, graphicsPath2);
								graphics.DrawPath(pen, graphicsPath2);
								using (Font font2 = new Font(Resources.UiStrings.ay(), Math.Max(5f, 6.5f * scale), FontStyle.Bold, GraphicsUnit.Pixel))
								{
									graphics.DrawString(Resources.UiStrings.RX(), font2, solidBrush2, new RectangleF(4f * scale, 20f * scale, 24f * scale, 8f * scale), format);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws a rounded square holding two label cards with an arrow from the left card to the
		/// right one. A band along the bottom holds a third label. All label texts and the font
		/// family come from UiStrings.
		/// </summary>
		private static void DrawBatchRename(Graphics graphics, int size)
		{
			float scale = size / 32f;
			using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(79, 70, 229)))
			{
				using (SolidBrush solidBrush2 = new SolidBrush(Color.White))
				{
					using (SolidBrush solidBrush3 = new SolidBrush(Color.FromArgb(245, 158, 11)))
					{
						using (Pen pen = new Pen(Color.FromArgb(15, 23, 42), Math.Max(1f, 1.2f * scale)))
						{
							using (Pen pen2 = new Pen(Color.FromArgb(16, 185, 129), Math.Max(1.5f, 2f * scale)))
							{
								using GraphicsPath graphicsPath = IconRenderer.RoundedRect(2f * scale, 2f * scale, 28f * scale, 28f * scale, 5f * scale);
								graphics.FillPath(solidBrush, graphicsPath);
								graphics.DrawPath(pen, graphicsPath);
								// The cards span x 4 to 14 and 18 to 28, both from y 6 to 20,
								// leaving a 4-unit gap for the arrow.
								using GraphicsPath graphicsPath2 = IconRenderer.RoundedRect(4f * scale, 6f * scale, 10f * scale, 14f * scale, 2f * scale);
								graphics.FillPath(solidBrush2, graphicsPath2);
								graphics.DrawPath(pen, graphicsPath2);
								using GraphicsPath graphicsPath3 = IconRenderer.RoundedRect(18f * scale, 6f * scale, 10f * scale, 14f * scale, 2f * scale);
								graphics.FillPath(solidBrush2, graphicsPath3);
								graphics.DrawPath(pen, graphicsPath3);
								using StringFormat format = new StringFormat
								{
									Alignment = StringAlignment.Center,
									LineAlignment = StringAlignment.Center
								};
								// Both card labels share this font, with a 6-pixel floor, so at
								// size 16 the size becomes 6 instead of 4.
								using (Font font = new Font(Resources.UiStrings.ay(), Math.Max(6f, 8f * scale), FontStyle.Bold, GraphicsUnit.Pixel))
								{
									using (SolidBrush solidBrush4 = new SolidBrush(Color.FromArgb(30, 41, 59)))
									{
										graphics.DrawString(Resources.UiStrings.Rx(), font, solidBrush4, new RectangleF(4f * scale, 6f * scale, 10f * scale, 14f * scale), format);
										graphics.DrawString(Resources.UiStrings.RY(), font, solidBrush4, new RectangleF(18f * scale, 6f * scale, 10f * scale, 14f * scale), format);
									}
								}
								// The arrow shaft runs from the left card's edge at x=14 to x=17.5
								// at y=13, the cards' vertical middle (6 + 14/2). The two head
								// strokes converge on the shaft's end.
								graphics.DrawLine(pen2, 14f * scale, 13f * scale, 17.5f * scale, 13f * scale);
								graphics.DrawLine(pen2, 16f * scale, 11f * scale, 17.5f * scale, 13f * scale);
								graphics.DrawLine(pen2, 16f * scale, 15f * scale, 17.5f * scale, 13f * scale);
								// The bottom band spans y 21 to 28, just below the cards, and its
								// label is centered in the same rectangle.
								using GraphicsPath graphicsPath4 = IconRenderer.RoundedRect(3f * scale, 21f * scale, 26f * scale, 7f * scale, 2f * scale);
								graphics.FillPath(solidBrush3, graphicsPath4);
								graphics.DrawPath(pen, graphicsPath4);
								using (Font font2 = new Font(Resources.UiStrings.ay(), Math.Max(4.5f, 6f * scale), FontStyle.Bold, GraphicsUnit.Pixel))
								{
									using (SolidBrush solidBrush5 = new SolidBrush(Color.White))
									{
										graphics.DrawString(Resources.UiStrings.Ry(), font2, solidBrush5, new RectangleF(3f * scale, 21f * scale, 26f * scale, 7f * scale), format);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws a tall bar and a horizontal bar that meet. A round badge covering the junction
		/// holds two interlocking arcs.
		/// </summary>
		private static void DrawAutoJoin(Graphics graphics, int size)
		{
			float scale = size / 32f;
			using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(29, 78, 216)))
			{
				using (SolidBrush solidBrush2 = new SolidBrush(Color.FromArgb(2, 132, 199)))
				{
					using (SolidBrush solidBrush3 = new SolidBrush(Color.FromArgb(16, 185, 129)))
					{
						using (Pen pen = new Pen(Color.FromArgb(15, 23, 42), Math.Max(1f, 1.2f * scale)))
						{
							using (Pen pen2 = new Pen(Color.White, Math.Max(1.4f, 2f * scale)))
							{
								using GraphicsPath graphicsPath = IconRenderer.RoundedRect(5f * scale, 3f * scale, 10f * scale, 26f * scale, 3f * scale);
								graphics.FillPath(solidBrush, graphicsPath);
								graphics.DrawPath(pen, graphicsPath);
								// The horizontal bar starts at x=11, inside the tall bar's span of
								// 5 to 15, and is drawn second, so the two overlap rather than
								// touch.
								using GraphicsPath graphicsPath2 = IconRenderer.RoundedRect(11f * scale, 11f * scale, 17f * scale, 10f * scale, 3f * scale);
								graphics.FillPath(solidBrush2, graphicsPath2);
								graphics.DrawPath(pen, graphicsPath2);
								// The badge spans 10 to 20 across and 11 to 21 down, centered at
								// (15,16). This is also the horizontal bar's vertical center, 11 +
								// 10/2, so the badge sits over the joint.
								graphics.FillEllipse(solidBrush3, 10f * scale, 11f * scale, 10f * scale, 10f * scale);
								graphics.DrawEllipse(pen, 10f * scale, 11f * scale, 10f * scale, 10f * scale);
								pen2.StartCap = LineCap.Round;
								pen2.EndCap = LineCap.Round;
								// The two 5-unit arcs are offset 2 units horizontally. The first
								// starts at the bottom, 90 degrees, and sweeps 200 degrees
								// clockwise through the left side. The second starts at the top,
								// 270 degrees, and sweeps through the right side. Their ends
								// overlap, giving two linked loops.
								graphics.DrawArc(pen2, 11.5f * scale, 13.5f * scale, 5f * scale, 5f * scale, 90f, 200f);
								graphics.DrawArc(pen2, 13.5f * scale, 13.5f * scale, 5f * scale, 5f * scale, 270f, 200f);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws a tall bar and a square block separated by a gap, with a divider line in the gap
		/// and arrows pointing outward toward each shape.
		/// </summary>
		private static void DrawAutoUnjoin(Graphics graphics, int size)
		{
			float scale = size / 32f;
			using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(30, 64, 175)))
			{
				using (SolidBrush solidBrush2 = new SolidBrush(Color.FromArgb(71, 85, 105)))
				{
					using (Pen pen = new Pen(Color.FromArgb(15, 23, 42), Math.Max(1f, 1.2f * scale)))
					{
						using (Pen pen2 = new Pen(Color.FromArgb(239, 68, 68), Math.Max(1.8f, 2.6f * scale)))
						{
							using (new SolidBrush(Color.FromArgb(254, 202, 202)))
							{
								using GraphicsPath graphicsPath = IconRenderer.RoundedRect(3f * scale, 3f * scale, 10f * scale, 26f * scale, 3f * scale);
								graphics.FillPath(solidBrush, graphicsPath);
								graphics.DrawPath(pen, graphicsPath);
								// The block starts at x=19 and the tall bar ends at x=13, which
								// leaves a 6-unit gap centered on x=16, where the divider is
								// drawn.
								using GraphicsPath graphicsPath2 = IconRenderer.RoundedRect(19f * scale, 11f * scale, 10f * scale, 10f * scale, 3f * scale);
								graphics.FillPath(solidBrush2, graphicsPath2);
								graphics.DrawPath(pen, graphicsPath2);
								pen2.StartCap = LineCap.Round;
								pen2.EndCap = LineCap.Round;
								// The divider spans y 4 to 28, nearly the full height. The arrow
								// at y=12 points left, with its tip at x=13 on the bar's edge. The
								// arrow at y=20 points right, with its tip at x=19 on the block's
								// edge.
								graphics.DrawLine(pen2, 16f * scale, 4f * scale, 16f * scale, 28f * scale);
								graphics.DrawLine(pen2, 16f * scale, 12f * scale, 13f * scale, 12f * scale);
								graphics.DrawLine(pen2, 14f * scale, 10f * scale, 13f * scale, 12f * scale);
								graphics.DrawLine(pen2, 14f * scale, 14f * scale, 13f * scale, 12f * scale);
								graphics.DrawLine(pen2, 16f * scale, 20f * scale, 19f * scale, 20f * scale);
								graphics.DrawLine(pen2, 18f * scale, 18f * scale, 19f * scale, 20f * scale);
								graphics.DrawLine(pen2, 18f * scale, 22f * scale, 19f * scale, 20f * scale);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws three stacked horizontal strips, a pointer triangle on the left, and a dimension
		/// line with ticks on the right. The pointer and ticks are aligned to the strips'
		/// positions.
		/// </summary>
		private static void DrawElevation(Graphics graphics, int size)
		{
			float scale = size / 32f;
			using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(239, 68, 68)))
			{
				using (SolidBrush solidBrush2 = new SolidBrush(Color.FromArgb(245, 158, 11)))
				{
					using (SolidBrush solidBrush3 = new SolidBrush(Color.FromArgb(16, 185, 129)))
					{
						using (Pen pen = new Pen(Color.FromArgb(15, 23, 42), Math.Max(1f, 1.2f * scale)))
						{
							using (Pen pen2 = new Pen(Color.FromArgb(15, 23, 42), Math.Max(1.4f, 2f * scale)))
							{
								using (SolidBrush solidBrush4 = new SolidBrush(Color.FromArgb(2, 132, 199)))
								{
									// The strips start at y 5, 13.5 and 22, a spacing of 8.5
									// units, and each is 5 units tall.
									using GraphicsPath graphicsPath = IconRenderer.RoundedRect(7f * scale, 5f * scale, 16f * scale, 5f * scale, 1.5f * scale);
									graphics.FillPath(solidBrush, graphicsPath);
									graphics.DrawPath(pen, graphicsPath);
									using GraphicsPath graphicsPath2 = IconRenderer.RoundedRect(7f * scale, 13.5f * scale, 16f * scale, 5f * scale, 1.5f * scale);
									graphics.FillPath(solidBrush2, graphicsPath2);
									graphics.DrawPath(pen, graphicsPath2);
									using GraphicsPath graphicsPath3 = IconRenderer.RoundedRect(7f * scale, 22f * scale, 16f * scale, 5f * scale, 1.5f * scale);
									graphics.FillPath(solidBrush3, graphicsPath3);
									graphics.DrawPath(pen, graphicsPath3);
									// The triangle's tip at (6,16) is level with the middle
									// strip's center, 13.5 + 5/2, and points at that strip.
									PointF[] points = new PointF[]
									{
										new PointF(2f * scale, 13.5f * scale),
										new PointF(6f * scale, 16f * scale),
										new PointF(2f * scale, 18.5f * scale)
									};
									graphics.FillPolygon(solidBrush4, points);
									graphics.DrawPolygon(pen, points);
									pen2.StartCap = LineCap.Round;
									pen2.EndCap = LineCap.Round;
									// The ticks sit at y 5, 16 and 27. These are the top strip's
									// top edge, the middle strip's center and the bottom strip's
									// bottom edge (22+5).
									graphics.DrawLine(pen2, 27f * scale, 4f * scale, 27f * scale, 28f * scale);
									graphics.DrawLine(pen2, 25f * scale, 5f * scale, 29f * scale, 5f * scale);
									graphics.DrawLine(pen2, 25f * scale, 16f * scale, 29f * scale, 16f * scale);
									graphics.DrawLine(pen2, 25f * scale, 27f * scale, 29f * scale, 27f * scale);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws two overlapping round badges with a label in each, linked by two arrows pointing
		/// in opposite directions. Both font families and both label texts come from UiStrings, and
		/// the first badge reuses the same text as the left card in the rename icon.
		/// </summary>
		private static void DrawTranslate(Graphics graphics, int size)
		{
			float scale = size / 32f;
			using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(2, 132, 199)))
			{
				using (SolidBrush solidBrush2 = new SolidBrush(Color.FromArgb(16, 185, 129)))
				{
					using (SolidBrush solidBrush3 = new SolidBrush(Color.White))
					{
						using (Pen pen = new Pen(Color.FromArgb(15, 23, 42), Math.Max(1f, 1.2f * scale)))
						{
							// Two fonts with different families and sizes, 12 and 11 units, each
							// floored at 8 pixels. At size 16 both labels are therefore drawn at 8
							// pixels.
							using (Font font = new Font(Resources.UiStrings.RZ(), Math.Max(8f, 12f * scale), FontStyle.Bold, GraphicsUnit.Pixel))
							{
								using (Font font2 = new Font(Resources.UiStrings.Rz(), Math.Max(8f, 11f * scale), FontStyle.Bold, GraphicsUnit.Pixel))
								{
									using (Pen pen2 = new Pen(Color.FromArgb(15, 23, 42), Math.Max(1.4f, 1.8f * scale)))
									{
										graphics.FillEllipse(solidBrush, 2f * scale, 5f * scale, 14f * scale, 14f * scale);
										graphics.DrawEllipse(pen, 2f * scale, 5f * scale, 14f * scale, 14f * scale);
										// The second badge spans 16 to 30 and 13 to 27. It touches
										// the first badge's right edge at x=16 and is drawn later,
										// so it lies over the shared region.
										graphics.FillEllipse(solidBrush2, 16f * scale, 13f * scale, 14f * scale, 14f * scale);
										graphics.DrawEllipse(pen, 16f * scale, 13f * scale, 14f * scale, 14f * scale);
										using StringFormat format = new StringFormat
										{
											Alignment = StringAlignment.Center,
											LineAlignment = StringAlignment.Center
										};
										graphics.DrawString(Resources.UiStrings.Rx(), font, solidBrush3, new RectangleF(2f * scale, 5f * scale, 14f * scale, 14f * scale), format);
										graphics.DrawString(Resources.UiStrings.rA(), font2, solidBrush3, new RectangleF(16f * scale, 13f * scale, 14f * scale, 14f * scale), format);
										pen2.StartCap = LineCap.Round;
										pen2.EndCap = LineCap.Round;
										// The upper arrow runs right along y=9 from 14 to 24, with
										// a single head stroke arriving from (21,6). The lower
										// arrow mirrors it, running left along y=23 from 18 to 8.
										graphics.DrawLine(pen2, 14f * scale, 9f * scale, 24f * scale, 9f * scale);
										graphics.DrawLine(pen2, 21f * scale, 6f * scale, 24f * scale, 9f * scale);
										graphics.DrawLine(pen2, 18f * scale, 23f * scale, 8f * scale, 23f * scale);
										graphics.DrawLine(pen2, 11f * scale, 26f * scale, 8f * scale, 23f * scale);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws a dark rounded square with two dashed guide lines and a brick-patterned wall block
		/// below them. A round badge holding a six-point lightning-like shape sits at the top
		/// right.
		/// </summary>
		private static void DrawAutoWall(Graphics graphics, int size)
		{
			float scale = size / 32f;
			using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(15, 23, 42)))
			{
				using (SolidBrush solidBrush2 = new SolidBrush(Color.FromArgb(41, 151, 255)))
				{
					using (new SolidBrush(Color.FromArgb(245, 158, 11)))
					{
						using (new SolidBrush(Color.FromArgb(186, 230, 253)))
						{
							using (Pen pen = new Pen(Color.FromArgb(30, 41, 59), Math.Max(1f, 1.2f * scale)))
							{
								using (Pen pen2 = new Pen(Color.FromArgb(245, 158, 11), Math.Max(1.4f, 2f * scale)))
								{
									using (SolidBrush solidBrush5 = new SolidBrush(Color.FromArgb(48, 209, 88)))
									{
										using (new Pen(Color.White, Math.Max(1.2f, 1.6f * scale)))
										{
											using GraphicsPath graphicsPath = IconRenderer.RoundedRect(2f * scale, 2f * scale, 28f * scale, 28f * scale, 5f * scale);
											graphics.FillPath(solidBrush, graphicsPath);
											graphics.DrawPath(pen, graphicsPath);
											// The dash style must be set before the two guide
											// lines are drawn. It stays on this pen, which is used
											// for nothing else.
											pen2.DashStyle = DashStyle.Dash;
											graphics.DrawLine(pen2, 4f * scale, 6f * scale, 24f * scale, 6f * scale);
											graphics.DrawLine(pen2, 4f * scale, 14f * scale, 24f * scale, 14f * scale);
											using GraphicsPath graphicsPath2 = IconRenderer.RoundedRect(4f * scale, 16f * scale, 24f * scale, 11f * scale, 2.5f * scale);
											graphics.FillPath(solidBrush2, graphicsPath2);
											graphics.DrawPath(pen, graphicsPath2);
											// This mortar pen's width is scale itself, floored at 1
											// pixel, so at size 16 the lines are 1 pixel and at
											// size 64 they are 2.
											using (Pen pen3 = new Pen(Color.FromArgb(191, 219, 254), Math.Max(1f, 1f * scale)))
											{
												// The horizontal joint at 21.5 splits the block,
												// which spans 16 to 27, into two courses. The
												// vertical joints are at 10 and 22 in the upper
												// course and at 16 in the lower one, so the joints
												// are staggered between courses.
												graphics.DrawLine(pen3, 4f * scale, 21.5f * scale, 28f * scale, 21.5f * scale);
												graphics.DrawLine(pen3, 10f * scale, 16f * scale, 10f * scale, 21.5f * scale);
												graphics.DrawLine(pen3, 22f * scale, 16f * scale, 22f * scale, 21.5f * scale);
												graphics.DrawLine(pen3, 16f * scale, 21.5f * scale, 16f * scale, 27f * scale);
											}
											// The badge is centered at (24,8) and drawn after the
											// guide lines, so it covers the right end of the upper
											// line, which stops at x=24.
											graphics.FillEllipse(solidBrush5, 18f * scale, 2f * scale, 12f * scale, 12f * scale);
											graphics.DrawEllipse(pen, 18f * scale, 2f * scale, 12f * scale, 12f * scale);
											PointF[] points = new PointF[]
											{
												new PointF(25f * scale, 3.5f * scale),
												new PointF(21.5f * scale, 8f * scale),
												new PointF(24.5f * scale, 8f * scale),
												new PointF(23f * scale, 12.5f * scale),
												new PointF(26.5f * scale, 7.5f * scale),
												new PointF(23.5f * scale, 7.5f * scale)
											};
											using (SolidBrush solidBrush6 = new SolidBrush(Color.White))
											{
												graphics.FillPolygon(solidBrush6, points);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws a rounded square holding a light sheet with three lines, the last one shorter, and
		/// a round badge with an X over the sheet's lower right corner.
		/// </summary>
		private static void DrawPurgeParams(Graphics graphics, int size)
		{
			float scale = size / 32f;
			using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(239, 68, 68)))
			{
				using (SolidBrush solidBrush2 = new SolidBrush(Color.FromArgb(254, 242, 242)))
				{
					using (Pen pen = new Pen(Color.FromArgb(185, 28, 28), Math.Max(1f, 1.2f * scale)))
					{
						using (Pen pen2 = new Pen(Color.FromArgb(220, 38, 38), Math.Max(1f, 1.4f * scale)))
						{
							using (Pen pen3 = new Pen(Color.White, Math.Max(2f, 2.4f * scale)))
							{
								using GraphicsPath graphicsPath = IconRenderer.RoundedRect(2f * scale, 2f * scale, 28f * scale, 28f * scale, 6f * scale);
								graphics.FillPath(solidBrush, graphicsPath);
								graphics.DrawPath(pen, graphicsPath);
								// The sheet is inset 4.5 units inside the badge on every side,
								// from 6.5 to 25.5, and has no outline, only a fill.
								using GraphicsPath graphicsPath2 = IconRenderer.RoundedRect(6.5f * scale, 6.5f * scale, 19f * scale, 19f * scale, 3f * scale);
								graphics.FillPath(solidBrush2, graphicsPath2);
								graphics.DrawLine(pen2, 9.5f * scale, 11f * scale, 22.5f * scale, 11f * scale);
								graphics.DrawLine(pen2, 9.5f * scale, 15.5f * scale, 22.5f * scale, 15.5f * scale);
								graphics.DrawLine(pen2, 9.5f * scale, 20f * scale, 17f * scale, 20f * scale);
								using (SolidBrush solidBrush3 = new SolidBrush(Color.FromArgb(185, 28, 28)))
								{
									// The circle spans 17 to 28, centered at (22.5,22.5). Each X
									// stroke runs 3 units either side of that center on both axes.
									graphics.FillEllipse(solidBrush3, 17f * scale, 17f * scale, 11f * scale, 11f * scale);
									graphics.DrawLine(pen3, 19.5f * scale, 19.5f * scale, 25.5f * scale, 25.5f * scale);
									graphics.DrawLine(pen3, 25.5f * scale, 19.5f * scale, 19.5f * scale, 25.5f * scale);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws a dark rounded square filled by a two-by-two grid of tiles in four fill colors,
		/// split by a cross of light lines through the center.
		/// </summary>
		private static void DrawFloorSplit(Graphics graphics, int size)
		{
			float scale = size / 32f;
			using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(15, 23, 42)))
			{
				using (SolidBrush solidBrush2 = new SolidBrush(Color.FromArgb(59, 130, 246)))
				{
					using (SolidBrush solidBrush3 = new SolidBrush(Color.FromArgb(96, 165, 250)))
					{
						using (SolidBrush solidBrush4 = new SolidBrush(Color.FromArgb(147, 197, 253)))
						{
							using (SolidBrush solidBrush5 = new SolidBrush(Color.FromArgb(191, 219, 254)))
							{
								// This pen's width has no floor and follows scale alone: 0.9
								// pixels at size 16 and 1.8 at size 32.
								using (Pen pen = new Pen(Color.FromArgb(248, 250, 252), 1.8f * scale))
								{
									using GraphicsPath graphicsPath = IconRenderer.RoundedRect(2.5f * scale, 2.5f * scale, 27f * scale, 27f * scale, 4f * scale);
									graphics.FillPath(solidBrush, graphicsPath);
									// Each tile is 10.5 units square. They start at 4.5 and 17,
									// leaving a gap from 15 to 17 on each axis whose middle is 16.
									using GraphicsPath graphicsPath2 = IconRenderer.RoundedRect(4.5f * scale, 4.5f * scale, 10.5f * scale, 10.5f * scale, 2f * scale);
									using GraphicsPath graphicsPath3 = IconRenderer.RoundedRect(17f * scale, 4.5f * scale, 10.5f * scale, 10.5f * scale, 2f * scale);
									using GraphicsPath graphicsPath4 = IconRenderer.RoundedRect(4.5f * scale, 17f * scale, 10.5f * scale, 10.5f * scale, 2f * scale);
									using GraphicsPath graphicsPath5 = IconRenderer.RoundedRect(17f * scale, 17f * scale, 10.5f * scale, 10.5f * scale, 2f * scale);
									graphics.FillPath(solidBrush2, graphicsPath2);
									graphics.FillPath(solidBrush3, graphicsPath3);
									graphics.FillPath(solidBrush4, graphicsPath4);
									graphics.FillPath(solidBrush5, graphicsPath5);
									// The cross lines run along x=16 and y=16 through the tile
									// gaps and stop at 3.5 and 28.5, inside the frame that spans
									// 2.5 to 29.5.
									graphics.DrawLine(pen, 16f * scale, 3.5f * scale, 16f * scale, 28.5f * scale);
									graphics.DrawLine(pen, 3.5f * scale, 16f * scale, 28.5f * scale, 16f * scale);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a closed rounded rectangle path from four quarter-circle arcs, one per corner,
		/// added clockwise from the top left. GraphicsPath joins each arc to the next with a
		/// straight edge, and CloseFigure adds the final left edge. Example: (2,2,28,28) with
		/// radius 6 gives a diameter of 12, so the arcs' boxes sit at x and y values of 2 and 18.
		/// Width and height should be at least twice the radius, or the corner arcs overlap. The
		/// caller owns the returned path.
		/// </summary>
		private static GraphicsPath RoundedRect(float x, float y, float width, float height, float radius)
		{
			GraphicsPath graphicsPath = new GraphicsPath();
			float diameter = radius * 2f;
			// The angles follow the GDI+ convention, measured clockwise from the positive x-axis:
			// 180 to 270 is the top-left corner, then top right, bottom right and bottom left.
			graphicsPath.AddArc(x, y, diameter, diameter, 180f, 90f);
			graphicsPath.AddArc(x + width - diameter, y, diameter, diameter, 270f, 90f);
			graphicsPath.AddArc(x + width - diameter, y + height - diameter, diameter, diameter, 0f, 90f);
			graphicsPath.AddArc(x, y + height - diameter, diameter, diameter, 90f, 90f);
			graphicsPath.CloseFigure();
			return graphicsPath;
		}
	}
}
