using System;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using AncientDesk.App.Services;
using AncientDesk.Core;
using AncientDesk.Core.Entities;

namespace AncientDesk.App.ViewModels
{
    public partial class CoinTypeListItem : ObservableObject
    {
        public Guid Id { get; }
        public string Authority { get; }
        public string Denomination { get; }
        public string MintAndDate { get; }
        public string Reference { get; }
        public string Material { get; }
        /// <summary>Localized "in collection's language" display of the
        /// stored culture/language value.</summary>
        public string CultureLabel { get; }
        /// <summary>image_assets.local_path for the obverse (ImageSide.Obverse).</summary>
        public string? ObverseImagePath { get; }
        /// <summary>Path for the reverse thumbnail (ImageSide.Reverse).</summary>
        public string? ReverseImagePath { get; }
        /// <summary>The image path the XAML binds to; the obverse image.</summary>
        public string? ImagePath => ObverseImagePath;
        /// <summary>
        /// Whitespace-only paths count as no image, so the thumbnail is hidden rather than bound to
        /// an unusable path.
        /// </summary>
        public bool HasImage => !string.IsNullOrWhiteSpace(ObverseImagePath);
        /// <summary>Whether this entry has a reverse image.</summary>
        public bool HasReverse => !string.IsNullOrWhiteSpace(ReverseImagePath);

        [ObservableProperty]
        private bool _isSelected;

        [ObservableProperty]
        private bool _isWanted;

        public CoinTypeListItem(CoinType t, string? userObverse = null, string? userReverse = null, bool wanted = false)
        {
            Id = t.Id;
            // A blank or whitespace authority shows the localized unknown label; otherwise the
            // localized authority is used.
            Authority = string.IsNullOrWhiteSpace(t.Authority) ? L.T("CatUnknownAuthority") : t.AuthorityLocalized;
            Denomination = t.DenominationLocalized ?? "";
            MintAndDate = CoinFormat.MintAndDate(t.Mint, t.DateFrom, t.DateTo);
            // The primary reference wins over the RIC reference; with neither, the row shows an
            // empty string rather than null.
            Reference = t.ReferencePrimary ?? t.RicReference ?? "";
            Material = t.MaterialLocalized ?? "";
            CultureLabel = t.CultureLocalized;
            // Sets the field directly, so no change notification is raised while the row is being
            // built.
            _isWanted = wanted;
            // Prefer the user-complemented image, then the resolver's pick.
            ObverseImagePath = userObverse ?? t.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse)?.LocalPath
                ?? t.Images.FirstOrDefault()?.LocalPath;
            // No fallback to an arbitrary image here, unlike the obverse, so a coin with only an
            // obverse never shows it on the reverse side.
            ReverseImagePath = userReverse ?? t.Images.FirstOrDefault(i => i.Side == ImageSide.Reverse)?.LocalPath;
        }
    }
}
