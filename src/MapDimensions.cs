/*
 * Holds the map's viewing state, centre, zoom, rotation, tilt, floor filter and display switches,
 * with property grid attributes on the ones shown to users. Copy duplicates only the camera part.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Hydro.MapView
{
    [Serializable]
    public class MapDimensions
    {
        //视角
        [Category("视角")]
        [DisplayName("中心")]
        [Browsable(true)]
        public PointF Center { get; set; }
        [Category("视角")]
        [DisplayName("缩放")]
        [Browsable(true)]
        public float zoom { get; set; } = 0.1f;
        [Category("视角")]
        [DisplayName("旋转角度")]
        [Browsable(true)]
        public double rotation { get; set; }
        double _rotationF;
        [Category("视角")]
        [DisplayName("俯视角度")]
        [Browsable(true)]
        public double rotationF { get {
                // While Lock2DView is on, the tilt reads and stores 90 whatever was set, so
                // switching the lock off later leaves 90 in place rather than the earlier value.
                if (Lock2DView)
                {
                    _rotationF = 90;
                }
                return _rotationF;
            } set {
                _rotationF = value;
                if (Lock2DView)
                {
                    _rotationF = 90;
                }
            }
        }
        [Category("视角")]
        [DisplayName("锁定平面视角")]
        [Browsable(true)]
        public bool Lock2DView { get; set; }
        [Category("视角")]
        [DisplayName("显示楼层")]
        [Browsable(true)]
        public int ShowFloor { get; set; } = int.MinValue;
        [Category("视角")]
        [DisplayName("显示背景")]
        [Browsable(true)]
        public bool isShowPic { get; set; } = true;
        [Category("视角")]
        [DisplayName("显示最不利点")]
        [Browsable(true)]
        public bool isShowUnfavor { get; set; } = true;
        public bool isAutoBackgroundImage;
        public ColourType ColourNode { get; set; }
        public ColourType ColourLink { get; set; }
        public bool isEditMode { get; set; } = true;
        public bool IsOrtho { get; set; } = true;
        /// <summary>
        /// Copies only centre, zoom, rotation, tilt and floor; the other members take their
        /// defaults. rotationF is read through its getter, so a locked source passes 90, while the
        /// copy itself is unlocked.
        /// </summary>
        public MapDimensions Copy()
        {
            return new MapDimensions() {
                Center = this.Center,
                zoom = this.zoom,
                rotation = this.rotation,
                rotationF = this.rotationF,
                ShowFloor = this.ShowFloor
            };
        }
    }
}
