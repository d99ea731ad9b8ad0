using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// The palettes of all images edited at once: Proxy shows the palette of the selected image, and
    /// every change made through it (range, colour scheme, alarm, ultra contrast, fixed span) is
    /// made on the palettes of all images added. Images without a palette are passed over.
    /// </summary>
    public class MultiplePalettesProxyManager
    {
        private readonly List<IRadiometricPalette> palettes = new List<IRadiometricPalette>();
        private readonly PalettesProxy proxy;

        public MultiplePalettesProxyManager()
        {
            proxy = new PalettesProxy(this);
        }

        public void Add(ISimplePalette palette)
        {
            IRadiometricPalette radiometric = palette as IRadiometricPalette;
            if (radiometric != null && radiometric.Palette != null)
                palettes.Add(radiometric);
        }

        /// <summary>Ends the adding: the proxy starts out as the first image's palette.</summary>
        public void FinalizeBuilding()
        {
            proxy.Show(palettes.FirstOrDefault());
        }

        /// <summary>The proxy shows this image's palette from now on (nothing is changed).</summary>
        public void SelectImage(IsiImage image)
        {
            IRadiometricPalette palette = image as IRadiometricPalette;
            if (palette != null && palettes.Contains(palette))
                proxy.Show(palette);
        }

        public ISimplePalette Proxy
        {
            get { return proxy; }
        }

        private class PalettesProxy : ISimplePalette, IRadiometricPalette
        {
            private readonly MultiplePalettesProxyManager manager;
            private readonly Palette palette = new Palette();
            private IRadiometricPalette shown;
            private bool showing;

            public PalettesProxy(MultiplePalettesProxyManager manager)
            {
                this.manager = manager;
                palette.PaletteChanged += HandOn;
            }

            /// <summary>Takes over the values of an image's palette without handing them on.</summary>
            public void Show(IRadiometricPalette source)
            {
                shown = source;
                if (source == null)
                    return;
                showing = true;
                Palette from = source.Palette;
                palette.Range.SetMinMaxValues(from.Range);
                palette.ColorScheme = from.ColorScheme;
                palette.SaturationColorType = from.SaturationColorType;
                palette.ColorAlarm.CopyFrom(from.ColorAlarm);
                palette.UltraContrastEnabled = from.UltraContrastEnabled;
                palette.UltraContrastRequired = from.UltraContrastRequired;
                showing = false;
            }

            private void HandOn(object sender, PaletteChangedHint hint)
            {
                if (showing)
                    return;
                foreach (IRadiometricPalette target in manager.palettes)
                {
                    switch (hint)
                    {
                        case PaletteChangedHint.PaletteRangeChanged:
                            target.Palette.Range.SetMinMaxValues(palette.Range);
                            break;
                        case PaletteChangedHint.ColorSchemeChanged:
                            // A scheme the camera does not offer is left out for that image.
                            if (target.AllowedColorSchemes == null || target.AllowedColorSchemes.ContainsKey(palette.ColorScheme.key))
                                target.ColorScheme = palette.ColorScheme;
                            break;
                        case PaletteChangedHint.UltraContrastChanged:
                            target.Palette.UltraContrastEnabled = palette.UltraContrastEnabled;
                            break;
                        default:
                            target.Palette.SaturationColorType = palette.SaturationColorType;
                            target.Palette.ColorAlarm.CopyFrom(palette.ColorAlarm);
                            break;
                    }
                }
            }

            public Palette Palette
            {
                get { return palette; }
            }

            public bool UltraContrastRequired
            {
                get { return shown != null && shown.UltraContrastRequired; }
            }

            public bool IsFixedImage
            {
                get { return shown != null && shown.IsFixedImage; }
                set
                {
                    foreach (IRadiometricPalette target in manager.palettes)
                        target.IsFixedImage = value;
                }
            }

            public TemperatureRange AutoScaleRange
            {
                get { return shown != null ? shown.AutoScaleRange : null; }
            }

            public PaletteColorScheme ColorScheme
            {
                get { return palette.ColorScheme; }
                set { palette.ColorScheme = value; }
            }

            public Dictionary<int, PaletteColorScheme> AllowedColorSchemes
            {
                get { return shown != null ? shown.AllowedColorSchemes : null; }
            }

            public Image GetPaletteScaleImage(TemperatureUnit unit)
            {
                return shown != null ? shown.GetPaletteScaleImage(unit) : null;
            }

            public Image GetPaletteScaleImage(TemperatureUnit unit, Size sz)
            {
                return shown != null ? shown.GetPaletteScaleImage(unit, sz) : null;
            }

            public Image GetPaletteScaleImage()
            {
                return shown as ISimplePalette != null ? ((ISimplePalette)shown).GetPaletteScaleImage() : null;
            }
        }
    }

    /// <summary>
    /// The emissivities of all images edited at once: Proxy starts with the first image's values,
    /// and a change of its emissivity or transmission is made on every image (transmission only where
    /// the camera supports it).
    /// </summary>
    public class MultipleEmissivitiesProxy
    {
        private readonly List<IEmissivity> images = new List<IEmissivity>();
        private readonly EmissivitiesProxy proxy = new EmissivitiesProxy();

        public MultipleEmissivitiesProxy()
        {
            proxy.Emissivity.EmissivityChanged += delegate
            {
                foreach (IEmissivity image in images)
                    image.Emissivity.Value = proxy.Emissivity.Value;
            };
        }

        private void TransmissionChanged(object sender, EventArgs e)
        {
            foreach (IEmissivity image in images)
            {
                if (image.Transmission != null && image.Transmission.Supported)
                    image.Transmission.Value = Math.Max(image.Transmission.MinimumValue, proxy.Transmission.Value);
            }
        }

        public void Add(IEmissivity image)
        {
            if (image == null || image.Emissivity == null)
                return;
            if (images.Count == 0)
            {
                proxy.Seed(image);
                proxy.Transmission.TransmissionChanged += TransmissionChanged;
            }
            images.Add(image);
        }

        public IEmissivity Proxy
        {
            get { return proxy; }
        }

        private class EmissivitiesProxy : IEmissivity
        {
            private readonly Emissivity emissivity = new Emissivity();
            private Transmission transmission = new Transmission(false);

            public void Seed(IEmissivity image)
            {
                emissivity.Value = image.Emissivity.Value;
                if (image.Transmission != null)
                {
                    transmission = new Transmission(image.Transmission.Supported);
                    transmission.MinimumValue = image.Transmission.MinimumValue;
                    transmission.Value = image.Transmission.Value;
                }
            }

            public Emissivity Emissivity
            {
                get { return emissivity; }
            }

            public Transmission Transmission
            {
                get { return transmission; }
            }
        }
    }

    /// <summary>
    /// The markers of all images edited at once: Proxy lists them all and reports their events;
    /// showing or hiding markers and the temperature unit are set on every image. Markers are not
    /// drawn or removed through it.
    /// </summary>
    public class MultipleMarkerCollectionsProxyManager
    {
        private readonly MarkersProxy proxy = new MarkersProxy();

        public void Add(IMarkers markers)
        {
            if (markers != null)
                proxy.Add(markers);
        }

        public IMarkers Proxy
        {
            get { return proxy; }
        }

        private class MarkersProxy : IMarkers
        {
            private readonly List<IMarkers> collections = new List<IMarkers>();

            public event EventHandler MarkerAdded;
            public event EventHandler MarkerModified;
            public event EventHandler MarkerRemoved;
            public event EventHandler ShowMarkersChanged;

            public void Add(IMarkers markers)
            {
                collections.Add(markers);
                markers.MarkerAdded += (sender, e) => MarkerAdded?.Invoke(sender, e);
                markers.MarkerModified += (sender, e) => MarkerModified?.Invoke(sender, e);
                markers.MarkerRemoved += (sender, e) => MarkerRemoved?.Invoke(sender, e);
                markers.ShowMarkersChanged += (sender, e) => ShowMarkersChanged?.Invoke(sender, e);
            }

            public List<Marker> Markers
            {
                get { return collections.SelectMany(c => c.Markers).ToList(); }
            }

            public MarkerTypes SupportedMarkerTypes
            {
                get { return MarkerTypes.None; }
            }

            /// <summary>Shown when any image shows its markers; setting it sets all.</summary>
            public bool ShowMarkers
            {
                get { return collections.Any(c => c.ShowMarkers); }
                set
                {
                    foreach (IMarkers c in collections)
                        c.ShowMarkers = value;
                }
            }

            public Marker SelectedMarker
            {
                get { return null; }
                set { }
            }

            public void AddMarker(Marker marker)
            {
                throw new NotSupportedException();
            }

            public void RemoveMarker(Marker marker)
            {
                throw new NotSupportedException();
            }

            public List<IPointMarker> PointMarkersForReport
            {
                get { return collections.SelectMany(c => c.PointMarkersForReport).ToList(); }
            }

            public List<IShapeMarker> ShapeMarkersForReport
            {
                get { return collections.SelectMany(c => c.ShapeMarkersForReport).ToList(); }
            }

            public void SetTemperatureUnit(TemperatureUnit unit)
            {
                foreach (IMarkers c in collections)
                    c.SetTemperatureUnit(unit);
            }
        }
    }
}
