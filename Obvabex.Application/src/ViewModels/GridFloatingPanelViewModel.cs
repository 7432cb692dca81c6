/*
 * Scales the thumbnail grid of a DocumentViewModel. Each Zoom assignment multiplies the grid item
 * size captured at construction by the factor and writes the result to the parent's
 * Thumbnails.GridViewItemSize. ZoomIn and ZoomOut step the factor by 1.25 and clamp it between the
 * limits in GridFloatingPanelValues.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows;

namespace Obvabex.Application.ViewModels
{

    public static class GridFloatingPanelValues
    {
        public static readonly double Min = 0.9;
        public static readonly double Max = 2.15;
        public static readonly double ZoomMultiplier = 1.25;
    }

    public class GridFloatingPanelViewModel : ViewModelBase
    {
        protected DocumentViewModel _parent;
        /// <summary>
        /// Static, so all instances share it and each constructor overwrites it with its parent's
        /// current item size.
        /// </summary>
        private static Size _defaultSize;

        public DocumentViewModel Parent
        {
            get => _parent;
            set => _parent = value;
        }

        double _zoom = 1.0;
        public double Zoom
        {
            get
            {
                return _zoom;
            }
            set
            {
                Set(ref _zoom, value);
                ZoomLayout();
            }
        }

        void ZoomLayout()
        {
            // E.g. a default of 100×140 at Zoom 1.25 gives 125×175.
            Size wantedSize = new Size()
            {
                Width = _defaultSize.Width * Zoom,
                Height = _defaultSize.Height * Zoom,
            };
            _parent.Thumbnails.GridViewItemSize = wantedSize;
        }






        public GridFloatingPanelViewModel(DocumentViewModel parent)
        {
            _parent = parent;
            // Must be captured before Zoom is ever set, since ZoomLayout scales from this base.
            _defaultSize = parent.Thumbnails.GridViewItemSize;
            //Commands
            ZoomInCommand = new RelayCommand(ZoomIn);
            ZoomOutCommand = new RelayCommand(ZoomOut);
        }


  
        public RelayCommand ZoomInCommand { get; }

        public RelayCommand ZoomOutCommand { get; }

        private void ZoomIn()
        {
            // Threshold is 2.15 / 1.25 = 1.72: 1.5625 steps to 1.953125, and the next step lands
            // on 2.15.
            if (Zoom > GridFloatingPanelValues.Max / GridFloatingPanelValues.ZoomMultiplier)
            {
                Zoom = GridFloatingPanelValues.Max;
            }
            else
            {
                Zoom *= GridFloatingPanelValues.ZoomMultiplier;
            }
        }
        private void ZoomOut()
        {
            // Threshold is 0.9 × 1.25 = 1.125: from 1.0 the step clamps to 0.9, while 1.25 steps
            // to 1.0.
            if (Zoom < GridFloatingPanelValues.Min * GridFloatingPanelValues.ZoomMultiplier)
            {
                Zoom = GridFloatingPanelValues.Min;
            }
            else
            {
                Zoom /= GridFloatingPanelValues.ZoomMultiplier;
            }
        }



    }



}
