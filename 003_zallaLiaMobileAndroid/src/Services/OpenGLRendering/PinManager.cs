/*
 * Groups a plan's pins by colour and icon and builds one combined bitmap and texture per group. It
 * keeps three views of the pins: All as a flat array, AllGrouped with every pin of each group, and
 * Drawable with only the visible pins, held at the same index as AllGrouped. UpdateVisible refills
 * Drawable from AllGrouped using each view model's Visible flag, and Draw batch-draws every
 * non-empty Drawable group. CreatePin adds a pin to a matching group or to a new one and resizes
 * the SpriteBatcher buffers to All.Length. Both list views must stay the same length and in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Opengl;
using Android.Views;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Helpers;
using zallaLia.Mobile.Core.ViewModels.Plans;
using Java.Lang;
using Java.Nio;
using System.Threading.Tasks;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public class PinManager : IManageOverlayItems<Pin>
    {
        private readonly PlanViewModel _viewModel;
        private readonly Context _context;
        public int TotalPolys { get; set; }

        public List<Pin[]> AllGrouped{get;set;}
        public Pin[] All { get; set; }
        public List<Pin[]> Drawable { get; set; }
        private Dictionary<string, PinViewModel[]> PinsByDefinition { get; set; }

        /// <summary>
        /// The pin size is a fixed pixel size divided by the initial plan size. With InitialWidth
        /// 1050, PinWidth is 0.05.
        /// </summary>
        public float PinWidth
        {
            get { return 52.5f / InitialWidth; }
        }

        public float PinHeight
        {
            get { return 62.5f / InitialHeight; }
        }

        internal float InitialHeight { get; set; }
        internal float InitialWidth { get; set; }

        /// <summary>
        /// Colours without a pin image of their own use the nearest: violet blue, grass green, purple pink.
        /// </summary>
        private readonly Dictionary<RecordColor, int> _pinColors = new Dictionary<RecordColor, int>
        {
            {RecordColor.black, Resource.Drawable.pin_01_clear },
            {RecordColor.blue, Resource.Drawable.pin_02_blue },
            {RecordColor.violet, Resource.Drawable.pin_02_blue },
            {RecordColor.bluegradient, Resource.Drawable.pin_04_cyan },
            {RecordColor.green, Resource.Drawable.pin_05_green },
            {RecordColor.grass, Resource.Drawable.pin_05_green },
            {RecordColor.orange, Resource.Drawable.pin_07_orange },
            {RecordColor.pink, Resource.Drawable.pin_08_pink },
            {RecordColor.red, Resource.Drawable.pin_09_red },
            {RecordColor.purple, Resource.Drawable.pin_08_pink },
        };

        /// <summary>
        /// Looking up an icon or colour that is not listed in these tables throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<RecordIcon, int> _pinIcons = new Dictionary<RecordIcon, int>
        {
            {RecordIcon.ico_Square,Resource.Drawable.pin_02a_nothing},
            {RecordIcon.ico_Permit,Resource.Drawable.pin_02b_attachment},
            {RecordIcon.ico_Risk,Resource.Drawable.pin_02c_bell},
            {RecordIcon.ico_Snag,Resource.Drawable.pin_02d_blocked},
            {RecordIcon.ico_Hammer,Resource.Drawable.pin_02e_built},
            {RecordIcon.ico_TechQuery,Resource.Drawable.pin_02f_call},
            {RecordIcon.ico_Wrench,Resource.Drawable.pin_02g_cog},
            {RecordIcon.ico_PaintBrush,Resource.Drawable.pin_02h_construct},
            {RecordIcon.ico_Electrical,Resource.Drawable.pin_02i_email},
            {RecordIcon.ico_Observation,Resource.Drawable.pin_02j_film},
            {RecordIcon.ico_Damage,Resource.Drawable.pin_02k_multiuser},
            {RecordIcon.ico_VoidClosure,Resource.Drawable.pin_02l_nosign},
            {RecordIcon.ico_Fire,Resource.Drawable.pin_02m_poll},
            {RecordIcon.ico_Star,Resource.Drawable.pin_02n_rate},
            {RecordIcon.ico_WaterWork,Resource.Drawable.pin_02o_refresh},
            {RecordIcon.ico_Triangle,Resource.Drawable.pin_02p_scale},
            {RecordIcon.ico_Cross,Resource.Drawable.pin_02q_text},
        };

        /// <summary>
        /// The order matters. Groups are built first, then the pins of each group, then All. Coords
        /// gets 8 floats per pin, one x,y pair for each of four corners.
        /// </summary>
        public PinManager(PlanViewModel viewModel, Context context)
        {
            _viewModel = viewModel;
            _context = context;
            PinsByDefinition = new Dictionary<string, PinViewModel[]>();
            AllGrouped = new List<Pin[]>();
            Drawable = new List<Pin[]>();
            All = new Pin[0];
            var pinList = new List<Pin>();
            ArrangePinsByDefinition(viewModel.Pins);

            // A 36-byte native-order buffer, nine floats, shared by every pin built here. Each pin
            // rewinds it before use.
            var floatBuffer =
            ByteBuffer.AllocateDirect(36)
                .Order(ByteOrder.NativeOrder())
                .AsFloatBuffer();

            foreach (var definition in PinsByDefinition)
            {
                pinList.AddRange(AddPinsToLists(definition, floatBuffer));
            }
            All = pinList.ToArray();
            SpriteBatcher.Coords = new float[All.Length*8];


            // This runs on a background task, so the shader buffers and Fb may not be ready when
            // the constructor returns. Fb holds 4 corners × 2 floats × 4 bytes, which is 32 bytes
            // per pin.
            Task.Factory.StartNew(() =>
            {
                ShaderManager.SpriteBatchShader.RecaculateBuffers(All.Length);

                SpriteBatcher.Fb = Java.Nio.ByteBuffer.AllocateDirect(All.Length * 4 * 4 * 2).Order(ByteOrder.NativeOrder())
                    .AsFloatBuffer();

            });
        }

        /// <summary>
        /// Colour and icon are taken from the first pin. Every pin in the group shares them,
        /// because each value in PinsByDefinition is one colour/icon group.
        /// </summary>
        private IEnumerable<Pin> AddPinsToLists(KeyValuePair<string, PinViewModel[]> defintion, FloatBuffer floatBuffer)
        {
            var red = BitmapFactory.DecodeResource(_context.Resources, _pinColors[defintion.Value.First().DisplayColour]);
            var black = BitmapFactory.DecodeResource(_context.Resources, _pinIcons[defintion.Value.First().DisplayIcon]);
            var bitmap = red.Combine(black);
            // A throwaway Pin is built only to create the texture. Its handle is then reused by
            // every pin in the group, so the bitmap is uploaded once.
            var bitmapHandle = new Pin(new PinViewModel(), bitmap, 1, this, xPosition: 1, yPosition: 1).TextureDataHandle;
            var drawables = new List<Pin>();

            foreach (var pinViewModel in defintion.Value)
            {
                floatBuffer.Position(0);
                var pin = new Pin(pinViewModel, floatBuffer, bitmap, bitmapHandle, this, (float)pinViewModel.XLocation, (float)pinViewModel.YLocation);
                drawables.Add(pin);
            }

            // Drawable and AllGrouped each get their own array, so replacing Drawable[i] later
            // leaves AllGrouped[i] untouched.
            Drawable.Add(drawables.ToArray());
            AllGrouped.Add(drawables.ToArray());
            return drawables;
        }

        private void ArrangePinsByDefinition(IEnumerable<PinViewModel> pins)
        {
            // Pins are sorted top to bottom and then left to right before grouping, and GroupBy
            // keeps that order within each group. The anonymous key compares colour and icon by
            // value.
            foreach (var pinGroup in pins.OrderBy(pin => pin.YLocation).ThenBy(pin => pin.XLocation).GroupBy(pin => new { X0 = pin.DisplayColour, X1 = pin.DisplayIcon }))
            {
                // Only the group's first pin is looked up for its definition name.
                var detailedPin = _viewModel.PlanManager.GetDetailedPins(new[] { pinGroup.First() }).FirstOrDefault();
                if (detailedPin != null)
                {
                    // A second colour/icon group for the same definition name is stored under a key
                    // extended with its colour and icon. A group whose first pin has no detail is dropped.
                    var key = detailedPin.RecordViewModel.RecordDefinitionName;
                    if (PinsByDefinition.ContainsKey(key))
                    {
                        key = key + "|" + pinGroup.Key.X0 + "|" + pinGroup.Key.X1;
                    }
                    PinsByDefinition.Add(key, pinGroup.ToArray());
                }
            }
        }

        public List<IFixedRelative> GetAll()
        {
            return All.Select(item => (IFixedRelative)item).ToList();
        }

        /// <summary>
        /// Sets every pin's Visible flag, then rebuilds Drawable[i] from AllGrouped[i]. For
        /// example, with ids {3, 7}, a group of pins 3, 5 and 7 becomes a Drawable entry of 3 and
        /// 7. Each pin is checked by a linear scan of the id array.
        /// </summary>
        public void UpdateVisible(IEnumerable<int> visblePinIds)
        {
            var allVisible = visblePinIds.ToArray();
            foreach (var pins in AllGrouped)
            {
                foreach (var pin in pins)
                {
                    if (allVisible.Contains(pin.ViewModel.PinID))
                    {
                        pin.ViewModel.Visible = true;
                    }
                    else
                    {
                        pin.ViewModel.Visible = false;
                    }
                }
            }

            for (int i = 0; i < AllGrouped.Count; i++)
            {
                Drawable[i] = AllGrouped[i].Where(pin => pin.ViewModel.Visible).ToArray();
            }

        }


        /// <summary>
        /// Empty groups are skipped because the batch reads pinList[0]. That first pin's
        /// CurrentPinZoom is used for the whole group.
        /// </summary>
        public void Draw(float alpha)
        {
            if (_viewModel.PinsVisible)
            {
                foreach (var pinList in Drawable)
                {
                    if (pinList.Length == 0) continue;
                    SpriteBatcher.Draw(pinList, alpha, pinList[0].CurrentPinZoom, PinWidth, PinHeight);
                }
            }
        }

        /// <summary>
        /// Unlike the constructor, this decodes and combines a fresh bitmap for each new pin.
        /// </summary>
        public Pin CreatePin(PinViewModel pinViewModel)
        {
            var red = BitmapFactory.DecodeResource(_context.Resources, _pinColors[pinViewModel.DisplayColour]);
            var black = BitmapFactory.DecodeResource(_context.Resources, _pinIcons[pinViewModel.DisplayIcon]);
            var shaderToDraw = red.Combine(black);

            var pin = new Pin(pinViewModel, shaderToDraw, 1, this, (float)pinViewModel.XLocation, (float)pinViewModel.YLocation);
            var detailedPin = _viewModel.PlanManager.GetDetailedPins(new[] { pinViewModel }).FirstOrDefault();
            // Only plain definition names are checked, and CreatePin never adds keys. A pin whose
            // definition was absent at construction therefore always starts a single-pin group.
            if (detailedPin != null && PinsByDefinition != null && (PinsByDefinition.Any() && PinsByDefinition.ContainsKey(detailedPin.RecordViewModel.RecordDefinitionName)))
            {
                // If no colour/icon group matches, the pin starts its own single-pin group.
                var matched = false;
                for (int i = 0; i < AllGrouped.Count; i++)
                {
                    var group = AllGrouped[i];
                    if (group.First().ViewModel.DisplayColour == pin.ViewModel.DisplayColour &&
                        group.First().ViewModel.DisplayIcon == pin.ViewModel.DisplayIcon)
                    {
                        // Arrays have a fixed length, so each one is copied to a list, extended
                        // and stored back. Drawable[i] and AllGrouped[i] are updated together to
                        // keep their indexes matched.
                        var drawableList = Drawable[i].ToList();
                        drawableList.Add(pin);
                        Drawable[i] = drawableList.ToArray();

                        var masterList = AllGrouped[i].ToList();
                        masterList.Add(pin);
                        AllGrouped[i] = masterList.ToArray();
                        matched = true;
                        break;
                    }
                }
                if (!matched)
                {
                    Drawable.Add(new[] { pin });
                    AllGrouped.Add(new[] { pin });
                }
            }
            else
            {
                Drawable.Add(new[] { pin });
                AllGrouped.Add(new[] { pin });
            }

            var list = All.ToList();
            list.Add(pin);
            All = list.ToArray();

            // This resizes the buffers on the calling thread once All has grown: 32 bytes in Fb
            // and 8 floats in Coords for each pin.
            ShaderManager.SpriteBatchShader.RecaculateBuffers(All.Length);
            SpriteBatcher.Fb = Java.Nio.ByteBuffer.AllocateDirect(All.Length * 4 * 4 * 2).Order(ByteOrder.NativeOrder())
                .AsFloatBuffer();
            SpriteBatcher.Coords = new float[All.Length * 8];
            return pin;
        }


        /// <summary>
        /// Bitmap for a pin being dragged, always cyan (bluegradient) with the film (observation) icon, whatever record it
        /// becomes.
        /// </summary>
        public Bitmap RequestNewPinBitmap()
        {
            var red = BitmapFactory.DecodeResource(_context.Resources, _pinColors[RecordColor.bluegradient]);
            var black = BitmapFactory.DecodeResource(_context.Resources, _pinIcons[RecordIcon.ico_Observation]);
            return red.Combine(black);
        }
    }
}
