/*
 * Maps a mouse position inside a view to pan-tilt control. Both public methods measure the point's
 * angle around the view's centre. CalculatePanTilt turns distance from the centre into signed pan
 * and tilt percentages, and GetCursor picks one of eight directional cursors.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmelin.Security.CCVMS.Core {
    public static class OnScreenPTZController {
        const int PTZ_SECTORS = 8;

        public static PanTilt CalculatePanTilt( int x, int y, int width, int height ) {
            var mousePt = new Point( x, y );
            var r = GetRadians( mousePt, width, height );

            var target = new Point( mousePt.X - ( width / 2 ), mousePt.Y - ( height / 2 ) );
            // Example: width 200 and x 150 give target X 50 and ratio 50/100 = 0.5; 0.5^1.25 ≈
            // 0.42, so pan ≈ 42. The exponent keeps values small near the centre and makes them
            // rise faster toward the edges.
            var p = ( Math.Pow( ( Math.Abs( target.X ) / (Double)( width / 2 ) ), 1.25 ) ) * 100;
            var t = ( Math.Pow( ( Math.Abs( target.Y ) / (Double)( height / 2 ) ), 1.25 ) ) * 100;
            // Clamped because points outside the view give ratios above 1.
            if( p > 100 ) {
                p = 100;
            }
            if( t > 100 ) {
                t = 100;
            }

            // The angle runs clockwise from straight up, so the left half gives negative pan and
            // the upper half (up to π/2 and beyond 3π/2) gives negative tilt.
            if( r > Math.PI ) {
                p = -p;
            } 

            if( r <= ( Math.PI / 2 ) || r > ( ( Math.PI * 3 ) / 2 ) ) {
                t = -t;
            }
            var panTilt = new PanTilt();
            panTilt.Pan = p;
            panTilt.Tilt = t;
            return panTilt;
        }

        public static Cursor GetCursor( int x, int y, int width, int height ) {
            var r = GetRadians( new Point( x, y ), width, height );
            // Each of the 8 sectors spans 45 degrees centred on its direction. North covers below
            // 22.5 degrees and, through the final return, 337.5 degrees and above.
            var arcSize = ( ( 2 * Math.PI ) / PTZ_SECTORS );
            var halfArcSize = arcSize / 2;
            if( r < halfArcSize ) {
                return Cursors.PanNorth;
            }
            if( r < halfArcSize + arcSize ) {
                return Cursors.PanNE;
            }
            if( r < halfArcSize + ( 2 * arcSize ) ) {
                return Cursors.PanEast;
            }
            if( r < halfArcSize + ( 3 * arcSize ) ) {
                return Cursors.PanSE;
            }
            if( r < halfArcSize + ( 4 * arcSize ) ) {
                return Cursors.PanSouth;
            }
            if( r < halfArcSize + ( 5 * arcSize ) ) {
                return Cursors.PanSW;
            }
            if( r < halfArcSize + ( 6 * arcSize ) ) {
                return Cursors.PanWest;
            }
            if( r < halfArcSize + ( 7 * arcSize ) ) {
                return Cursors.PanNW;
            }
            return Cursors.PanNorth;
        }

        static double GetRadians( Point mousePt, int width, int height ) {
            var pt = new Point( mousePt.X - ( width / 2 ), mousePt.Y - ( height / 2 ) );
            // Atan2 gives (-π, π] in screen coordinates, where y grows downward. Adding 2.5π and
            // taking the modulo maps that to [0, 2π), with straight up at 0 and a point right of
            // centre at π/2.
            return ( Math.Atan2( pt.Y, pt.X ) + ( Math.PI * 2.5 ) ) % ( Math.PI * 2 );
        }
    }
}
