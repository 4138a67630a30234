/*
 * Checks ShapeClass's rules. Valid needs a non-empty name and image and, when an end date is set,
 * an end strictly after the start. Setting ShapeImage raises change notices for ShapeImage and
 * then ShapeBitmap. A null image reads back as DataSourceClass.DefaultByteImage, which is BMP
 * data, and such a shape still counts as valid.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using Xunit;

namespace LayoutManager.Tests
{
    public class ShapeClassTests
    {
        /// <summary>
        /// A baseline shape that passes Valid; each case below takes a fresh copy and breaks one
        /// field.
        /// </summary>
        private static ShapeClass ValidShape()
        {
            return new ShapeClass
            {
                Name = "Lathe",
                ShapeImage = new byte[] { 1, 2, 3 },
                DateFrom = new DateTime(2024, 1, 1),
                DateTo = new DateTime(2025, 1, 1)
            };
        }

        [Fact]
        public void ValidNeedsANameAnImageAndAnEndAfterTheStart()
        {
            Assert.True(ValidShape().Valid);

            ShapeClass noName = ValidShape();
            noName.Name = "";
            Assert.False(noName.Valid);

            ShapeClass noImage = ValidShape();
            noImage.ShapeImage = new byte[0];
            Assert.False(noImage.Valid);

            ShapeClass sameDay = ValidShape();
            // Equal start and end dates fail, so the end must be strictly later.
            sameDay.DateTo = sameDay.DateFrom;
            Assert.False(sameDay.Valid);

            ShapeClass noEnd = ValidShape();
            // A null DateTo means no end date and is accepted.
            noEnd.DateTo = null;
            Assert.True(noEnd.Valid);
        }

        [Fact]
        public void NewImageNotifiesTheImageAndTheBitmap()
        {
            ShapeClass shape = ValidShape();
            var changed = new List<string>();
            shape.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            shape.ShapeImage = new byte[] { 4, 5 };

            // Assert.Equal on sequences also checks order: ShapeImage is notified before
            // ShapeBitmap.
            Assert.Equal(new[] { "ShapeImage", "ShapeBitmap" }, changed);
        }

        [Fact]
        public void ShapeWithoutImageDataFallsBackToTheNoImageBitmap()
        {
            ShapeClass shape = ValidShape();
            // The cast makes the null a Binary value for the Binary-typed property.
            shape.ShapeImage = (Binary)null;

            byte[] image = shape.ShapeImage.ToArray();

            Assert.Equal(DataSourceClass.DefaultByteImage, image);
            // B and M are the first two bytes of a BMP file header.
            Assert.Equal((byte)'B', image[0]);
            Assert.Equal((byte)'M', image[1]);
            Assert.True(shape.Valid);
        }
    }
}
