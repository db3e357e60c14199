/*
 * Cuts a zoomed, centred region out of a source MagickImage, scales it to a target size and
 * composites it onto a caller-supplied finalImage; nothing is returned. Most of the routines
 * follow the same steps. They size a crop window to the target's aspect ratio and the zoom level,
 * place its origin from a fractional imageCentre divided by zoom, and clamp that origin inside the
 * source. They then crop a new MagickImage built from the source, resize it, and composite it at a
 * given offset. They differ in how the window's fallback axis is chosen, how coordinates are
 * rounded, and where the result lands. The mount routine ignores zoom and centre and instead
 * scales the source to cover the whole destination.
 */
using System;
using System.Timers;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using ImageMagick;

namespace ZalraFen.ShoppingCart;

public partial class ShoppingCart : UserControl
{
    // cropping info

    private void cropMainImageForGalleryMagick(MagickImage finalImage, MagickImage image, double wholeWidth, double wholeHeight, double zoomLevel, Point imageCentre, double offsetY)
    {
        // The window width is source width divided by zoom, and its height follows the target's
        // height/width ratio. For example, a 4000x3000 source, an 800x600 target and zoom 2 give a
        // 2000x1500 window.
        double sWidth = image.Width;
        double sHeight = image.Height;
        double widthNh = wholeHeight / wholeWidth;
        double sx = sWidth / zoomLevel;
        double sy = sx * widthNh;
        // The fallback is tested after zoom is applied. If the window would be taller than the
        // source, its height becomes source height divided by zoom and its width follows the
        // target's width/height ratio.
        if (sy > sHeight)
        {
            widthNh = wholeWidth / wholeHeight;
            sy = sHeight / zoomLevel;
            sx = sy * widthNh;
        }
        double heightNw = wholeHeight / wholeWidth;
        // The origin is the centre fraction times the source size, divided by zoom. With centre
        // (0.5, 0.5) the example above starts at (1000, 750) and stays within the clamp limits of
        // 2000 and 1500.
        double finalSX = (imageCentre.X * sWidth) / zoomLevel;
        double finalSY = (imageCentre.Y * sHeight) / zoomLevel;
        if (finalSX < 0)
        {
            finalSX = 0;
        }
        else if (finalSX > sWidth - sx)
        {
            finalSX = sWidth - sx;
        }
        if (finalSY < 0)
        {
            finalSY = 0;
        }
        else if (finalSY > (sHeight - sy))
        {
            finalSY = (sHeight - sy);
        }

        using MagickImage subImage = new(image);
        // Convert.ToInt32 rounds the origin to the nearest integer, with ties going to even. The
        // size is rounded up, so the window can be a pixel larger than computed.
        subImage.Crop(new MagickGeometry(Convert.ToInt32(finalSX), Convert.ToInt32(finalSY), Convert.ToUInt32(Math.Ceiling(sx)), Convert.ToUInt32(Math.Ceiling(sy))));
        MagickGeometry subImageGeometry = new(Convert.ToUInt32(wholeWidth), Convert.ToUInt32(wholeHeight));
        // IgnoreAspectRatio is not set, so Resize keeps the crop's proportions and fits them
        // inside wholeWidth x wholeHeight. The result can fall a pixel short on one axis.
        subImage.Resize(subImageGeometry);

        // The result is drawn at the left edge, shifted down by offsetY rounded up.
        finalImage.Composite(subImage, 0, Convert.ToInt32(Math.Ceiling(offsetY)));
    }

    /// <summary>
    /// This works like the gallery variant, but it floors the origin, forces the exact target size,
    /// and always draws at (0, 0).
    /// </summary>
    private void cropImageNoWrapMagick(MagickImage finalImage, MagickImage sourceImage, double wholeWidth, double wholeHeight, double zoomLevel, Point imageCentre, double canvasFloatGap = 0)
    {
        //determines scale & offset of crop based on imageCentre, zoomLevel and full image size
        double imageWidth = 0;
        double imageHeight = 0;
        imageWidth = sourceImage.Width;
        imageHeight = sourceImage.Height;

        double widthNh = wholeHeight / wholeWidth;
        double sx = imageWidth / zoomLevel;
        double sy = sx * widthNh;
        double heightNw = wholeHeight / wholeWidth;
        // This fallback test depends only on the source's shape, not on zoom. A 1000x1000 source
        // into an 800x400 target gives 500, which is not above 1000, so the window is
        // width-driven. Into a 400x800 target it gives 2000, which is above 1000, so the window is
        // height-driven.
        if ((imageWidth * heightNw) > imageHeight)
        {
            widthNh = wholeWidth / wholeHeight;
            sy = imageHeight / zoomLevel;
            sx = sy * widthNh;
        }
        double finalSX = (imageCentre.X * imageWidth) / zoomLevel;
        double finalSY = (imageCentre.Y * imageHeight) / zoomLevel;
        if (finalSX < 0)
        {
            finalSX = 0;
        }
        else if (finalSX > imageWidth - sx)
        {
            finalSX = imageWidth - sx;
        }
        if (finalSY < 0)
        {
            finalSY = 0;
        }
        else if (finalSY > (imageHeight - sy))
        {
            finalSY = (imageHeight - sy);
        }
        Rect cropRect = new Rect(Math.Floor(finalSX), Math.Floor(finalSY), Math.Ceiling(sx), Math.Ceiling(sy));

        using MagickImage subImage = new(sourceImage);
        // The origin is floored here, while the size is still rounded up.
        subImage.Crop(new MagickGeometry(Convert.ToInt32(Math.Floor(finalSX)), Convert.ToInt32(Math.Floor(finalSY)), Convert.ToUInt32(Math.Ceiling(sx)), Convert.ToUInt32(Math.Ceiling(sy))));
        MagickGeometry subImageGeometry = new(Convert.ToUInt32(Math.Floor(wholeWidth)), Convert.ToUInt32(Math.Floor(wholeHeight)));
        // IgnoreAspectRatio makes the output exactly the floored wholeWidth x wholeHeight. It
        // stretches slightly if rounding changed the crop's ratio.
        subImageGeometry.IgnoreAspectRatio = true;
        subImage.Resize(subImageGeometry);

        finalImage.Composite(subImage, 0, 0);
    }

    /// <summary>
    /// The crop and scaling are the same as in cropImageNoWrapMagick. Only the placement differs:
    /// the result is inset by borderWidth.
    /// </summary>
    private void cropImageForGlassless(MagickImage finalImage, MagickImage sourceImage, double wholeWidth, double wholeHeight, double zoomLevel, Point imageCentre, double borderWidth)
    {
        //determines scale & offset of crop based on imageCentre, zoomLevel and full image size
        double imageWidth = 0;
        double imageHeight = 0;
        imageWidth = sourceImage.Width;
        imageHeight = sourceImage.Height;

        double widthNh = wholeHeight / wholeWidth;
        double sx = imageWidth / zoomLevel;
        double sy = sx * widthNh;
        double heightNw = wholeHeight / wholeWidth;
        if ((imageWidth * heightNw) > imageHeight)
        {
            widthNh = wholeWidth / wholeHeight;
            sy = imageHeight / zoomLevel;
            sx = sy * widthNh;
        }
        double finalSX = (imageCentre.X * imageWidth) / zoomLevel;
        double finalSY = (imageCentre.Y * imageHeight) / zoomLevel;
        if (finalSX < 0)
        {
            finalSX = 0;
        }
        else if (finalSX > imageWidth - sx)
        {
            finalSX = imageWidth - sx;
        }
        if (finalSY < 0)
        {
            finalSY = 0;
        }
        else if (finalSY > (imageHeight - sy))
        {
            finalSY = (imageHeight - sy);
        }
        Rect cropRect = new Rect(Math.Floor(finalSX), Math.Floor(finalSY), Math.Ceiling(sx), Math.Ceiling(sy));

        using (MagickImage subImage = new(sourceImage))
        {
            subImage.Crop(new MagickGeometry(Convert.ToInt32(Math.Floor(finalSX)), Convert.ToInt32(Math.Floor(finalSY)), Convert.ToUInt32(Math.Ceiling(sx)), Convert.ToUInt32(Math.Ceiling(sy))));
            MagickGeometry subImageGeometry = new(Convert.ToUInt32(Math.Floor(wholeWidth)), Convert.ToUInt32(Math.Floor(wholeHeight)));
            subImageGeometry.IgnoreAspectRatio = true;
            subImage.Resize(subImageGeometry);

            // The result is offset by the rounded borderWidth on both axes. Composite does not
            // enlarge finalImage, so the destination must be at least wholeWidth + borderWidth by
            // wholeHeight + borderWidth for the crop to show fully.
            finalImage.Composite(subImage, Convert.ToInt32(borderWidth), Convert.ToInt32(borderWidth));
        }
    }

    /// <summary>
    /// zoomLevel, imageCentre, wholeWidth and wholeHeight are not read here. The destination's own
    /// size drives the result.
    /// </summary>
    private void cropImageForMountMagick(MagickImage finalImage, MagickImage sourceImage, double wholeWidth, double wholeHeight, double zoomLevel, Point imageCentre)
    {
        // This is cover scaling: first the source is fitted to the destination width, and if that
        // leaves it too short, it is fitted to the height instead. For example, a 1000x500 source
        // onto a 400x400 destination gives 400x200, which is too short, so it is rescaled to
        // 800x400.
        double ratioNw = Convert.ToDouble(sourceImage.Height) / Convert.ToDouble(sourceImage.Width);
        double normalX = finalImage.Width;
        double normalY = normalX * ratioNw;
        if (normalY < finalImage.Height)
        {
            ratioNw = Convert.ToDouble(sourceImage.Width) / Convert.ToDouble(sourceImage.Height);
            normalY = finalImage.Height;
            normalX = normalY * ratioNw;
        }

        // Half of the overflow on each axis centres the visible part. In the example difX is 200
        // and difY is 0.
        double difX = (normalX - finalImage.Width) / 2;
        double difY = (normalY - finalImage.Height) / 2;
        Rect cropRect = new Rect(Math.Floor(difX), Math.Floor(difY), Math.Ceiling(normalX), Math.Ceiling(normalY));
        using MagickImage subImage = new(sourceImage);
        MagickGeometry subImageGeometry = new(Convert.ToUInt32(normalX), Convert.ToUInt32(normalY));
        subImage.Resize(subImageGeometry);
        // The crop starts at the centred offset of the already resized copy. Anything beyond the
        // destination's bounds is clipped when it is composited at (0, 0).
        subImage.Crop(new MagickGeometry(Convert.ToInt32(cropRect.X), Convert.ToInt32(cropRect.Y), Convert.ToUInt32(cropRect.Width), Convert.ToUInt32(cropRect.Height)));

        finalImage.Composite(subImage, 0, 0);
    }

    /// <summary>
    /// This is the same window selection as cropImageNoWrapMagick, measured against one opening
    /// rather than the whole canvas. The result lands at drawFrom.
    /// </summary>
    private void cropImageForMultiMagick(MagickImage finalImage, MagickImage sourceImage, Point drawFrom, double openingWidth, double openingHeight, double zoomLevel, Point imageCentre)
    {
        //determines scale & offset of crop based on imageCentre, zoomLevel and full image size
        Rect selectedCropBounds = new Rect();
        double imageWidth = sourceImage.Width;
        double imageHeight = sourceImage.Height;

        double widthNh = openingHeight / openingWidth;
        double sx = imageWidth / zoomLevel;
        double sy = sx * widthNh;
        double heightNw = openingHeight / openingWidth;
        // The fallback axis is chosen from the source's shape against the opening's ratio,
        // independent of zoom.
        if ((imageWidth * heightNw) > imageHeight)
        {
            widthNh = openingWidth / openingHeight;
            sy = imageHeight / zoomLevel;
            sx = sy * widthNh;
        }
        double finalSX = (imageCentre.X * imageWidth) / zoomLevel;
        double finalSY = (imageCentre.Y * imageHeight) / zoomLevel;
        if (finalSX < 0)
        {
            finalSX = 0;
        }
        else if (finalSX > imageWidth - sx)
        {
            finalSX = imageWidth - sx;
        }
        if (finalSY < 0)
        {
            finalSY = 0;
        }
        else if (finalSY > (imageHeight - sy))
        {
            finalSY = (imageHeight - sy);
        }
        selectedCropBounds = new Rect(Math.Floor(finalSX), Math.Floor(finalSY), Math.Ceiling(sx), Math.Ceiling(sy));

        using MagickImage subImage = new(sourceImage);
        subImage.Crop(new MagickGeometry(Convert.ToInt32(selectedCropBounds.X), Convert.ToInt32(selectedCropBounds.Y), Convert.ToUInt32(selectedCropBounds.Width), Convert.ToUInt32(selectedCropBounds.Height)));
        MagickGeometry subImageGeometry = new(Convert.ToUInt32(openingWidth), Convert.ToUInt32(openingHeight));
        // The resize keeps the aspect ratio, so the crop fits within openingWidth x openingHeight
        // rather than being stretched to it.
        subImage.Resize(subImageGeometry);

        // drawFrom is rounded to whole pixels and used as the opening's top-left corner in
        // finalImage.
        finalImage.Composite(subImage, Convert.ToInt32(drawFrom.X), Convert.ToInt32(drawFrom.Y));
    }
}
