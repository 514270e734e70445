/*
 * View model for identifying a coin from photos of its obverse and reverse. Photos are picked
 * through the dialog service, and a face can be cropped or have its background removed in a shared
 * crop overlay; _cropTarget records which face the overlay will write back to. Identify loads the
 * full catalogue, builds per-coin lists of images for each side, runs the recognition service on a
 * background thread and fills Candidates. RefineWithAi sends the same photo paths to the vision
 * service and formats its fields as text. Selecting a candidate or activating a licence navigates
 * to a view model resolved from the service provider.
 */
using System.Collections.ObjectModel;
using AncientDesk.App.Services;
using AncientDesk.Core;
using AncientDesk.Core.Catalogue;
using AncientDesk.Core.Entities;
using AncientDesk.Core.Images;
using AncientDesk.Core.Recognition;
using AncientDesk.Core.Vision;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace AncientDesk.App.ViewModels
{
    public partial class IdentifyViewModel : ViewModelBase
    {
        private readonly ICatalogueService _catalogue;
        private readonly ICoinRecognitionService _recognition;
        private readonly IVisionIdentificationService _vision;
        private readonly IImageCropper _cropper;
        private readonly DialogService _dialog;
        private readonly NavigationService _navigation;
        private readonly IServiceProvider _sp;

        /// <summary>
        /// Set once in the constructor from the licence state, so it does not change for the
        /// lifetime of this instance.
        /// </summary>
        public bool IsFull { get; }
        public bool IsDemo => !IsFull;

        [RelayCommand]
        private void ActivateLicense() => _navigation.Navigate(_sp.GetRequiredService<SettingsViewModel>());

        // Hangi yüz kırpılıyor (0 = Aversi, 1 = Reversi)?
        private int _cropTarget;

        /// <summary>
        /// CropImagePath is the image the overlay shows; background removal can replace it with a
        /// temp file before the face is committed.
        /// </summary>
        [ObservableProperty] private bool _cropVisible;
        [ObservableProperty] private string? _cropImagePath;
        [ObservableProperty] private string? _obversePhotoPath;
        [ObservableProperty] private string? _reversePhotoPath;
        /// <summary>
        /// The attribute applies to both fields declared on the next line, so changing either
        /// generated property also raises a change for HasAnyPhoto.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(HasAnyPhoto))]
        private bool _hasObverse, _hasReverse;
        [ObservableProperty] private bool _isRecognizing;
        [ObservableProperty] private bool _hasCandidates;
        [ObservableProperty] private bool _noMatch;
        [ObservableProperty] private string _status = L.T("IdStatusInitial");

        // --- Yapay zeka ile inceleme ---
        [ObservableProperty] private bool _aiEnabled;
        [ObservableProperty] private string _aiProviderLabel = "";
        [ObservableProperty] private bool _aiBusy;
        [ObservableProperty] private bool _hasAiResult;
        [ObservableProperty] private string _aiResultText = "";
        [ObservableProperty] private string _aiError = "";
        [ObservableProperty] private bool _hasAiError;

        /// <summary>
        /// Has no backing field; change notification for it comes from the attribute on the two
        /// flags.
        /// </summary>
        public bool HasAnyPhoto => HasObverse || HasReverse;

        [RelayCommand]
        private async Task RefineWithAi()
        {
            // Configuration is read again here, so a provider set up after this view model was
            // built is picked up.
            AiEnabled = _vision.IsConfigured;
            AiProviderLabel = _vision.ProviderLabel;
            if (!AiEnabled)
            {
                AiError = L.T("IdAiConfigFirst");
                HasAiError = true;
                HasAiResult = false;
                return;
            }
            // With no photo the command returns without clearing any earlier AI result or error.
            if (!HasAnyPhoto) return;

            AiBusy = true;
            // Yeni bir sorgu başlıyor — önceki hata/sonucu gizle.
            AiError = "";
            HasAiError = false;
            HasAiResult = false;
            // The finally block resets AiBusy on the early return for a failed result as well as
            // on success.
            try
            {
                // Either path may be null when only one face has been imported.
                var result = await _vision.IdentifyAsync(ObversePhotoPath, ReversePhotoPath);
                if (!result.Success)
                {
                    AiError = result.Error ?? L.T("IdAiFailed");
                    HasAiError = true;
                    return;
                }
                var lines = new List<string>();
                // Blank fields are skipped. For example, if only Authority and Mint are filled,
                // AiResultText holds two lines joined by a newline; if no field is filled, the
                // fallback text is shown instead.
                void add(string label, string? value)
                {
                    if (!string.IsNullOrWhiteSpace(value)) lines.Add(L.F("IdAiLine", label, value));
                }
                add(L.T("LblAuthority"), result.Authority);
                add(L.T("FieldDenomination"), result.Denomination);
                add(L.T("FieldMintMark"), result.Mint);
                add(L.T("LblMetal"), result.Material);
                add(L.T("DetDate"), result.DateText);
                add(L.T("LblObverseLegendLong"), result.ObverseLegend);
                add(L.T("LblReverseLegendLong"), result.ReverseLegend);
                add(L.T("IdAiConfidence"), result.Confidence);
                add(L.T("FieldDescription"), result.Description);
                AiResultText = lines.Count > 0 ? string.Join("\n", lines) : L.T("IdAiNothingAncient");
                HasAiResult = true;
            }
            finally { AiBusy = false; }
        }

        /// <summary>
        /// Identify clears this collection and refills it in place, in the order the recognition
        /// service returns its matches.
        /// </summary>
        public ObservableCollection<RecognitionCandidate> Candidates { get; } = new();

        public IdentifyViewModel(
            ICatalogueService catalogue,
            ICoinRecognitionService recognition,
            IVisionIdentificationService vision,
            IImageCropper cropper,
            DialogService dialog,
            NavigationService navigation,
            AncientDesk.Core.Licensing.ILicenseEngine license,
            IServiceProvider sp)
        {
            _catalogue = catalogue;
            _recognition = recognition;
            _vision = vision;
            _cropper = cropper;
            _dialog = dialog;
            _navigation = navigation;
            _sp = sp;
            IsFull = license.State.IsUnlocked;
            AiEnabled = _vision.IsConfigured;
            AiProviderLabel = _vision.ProviderLabel;
        }

        [RelayCommand]
        private async Task ImportObverse()
        {
            // A null path means the dialog was cancelled, so the current photo and status are
            // kept.
            var p = await _dialog.PickImageAsync();
            if (p is null) return;
            ObversePhotoPath = p;
            HasObverse = true;
            Status = L.T(HasReverse ? "IdStatusBothReady" : "IdStatusObverseReady");
        }

        [RelayCommand]
        private async Task ImportReverse()
        {
            var p = await _dialog.PickImageAsync();
            if (p is null) return;
            ReversePhotoPath = p;
            HasReverse = true;
            // Both sides are ready only with an obverse too; a lone reverse keeps the prompt for one.
            if (HasObverse) Status = L.T("IdStatusBothReady");
        }

        [RelayCommand]
        private void CropObverse()
        {
            if (!HasObverse) return;
            // The value 0 makes SetFace write the obverse path and 1 makes it write the reverse
            // path.
            _cropTarget = 0;
            CropImagePath = ObversePhotoPath;
            CropVisible = true;
        }

        [RelayCommand]
        private void CropReverse()
        {
            if (!HasReverse) return;
            _cropTarget = 1;
            CropImagePath = ReversePhotoPath;
            CropVisible = true;
        }

        [RelayCommand]
        private void CancelCrop() => CropVisible = false;

        /// <summary>Kırpma ekranından açılan arka plan silme — paylaşılan servis.</summary>
        [RelayCommand]
        private void RemoveBackgroundInCrop()
        {
            if (string.IsNullOrWhiteSpace(CropImagePath)) return;
            // The remover is resolved from the provider on each call. On success only the overlay
            // image changes; the face's photo path is updated later by ApplyCrop or CommitCrop.
            var path = _sp.GetRequiredService<AncientDesk.Core.Images.IImageBackgroundRemover>()
                          .RemoveBackgroundToTemp(CropImagePath);
            if (path is not null)
            {
                CropImagePath = path;
                return;
            }

            Status = L.T("CceBackgroundNotRemoved");
        }

        /// <summary>
        /// The rectangle is given relative to the image and is passed to the cropper unchanged. If
        /// the cropper returns null, the uncropped overlay image is used, which may already be the
        /// background-removed temp file.
        /// </summary>
        public void ApplyCrop(double relX, double relY, double relW, double relH)
        {
            if (string.IsNullOrWhiteSpace(CropImagePath)) { CropVisible = false; return; }
            var saved = _cropper.CropToTemp(CropImagePath, relX, relY, relW, relH);
            SetFace(saved ?? CropImagePath);
        }

        /// <summary>Başka bir editör (ör. Background Cut-out) sonucunu doğrudan önizlemeye basar.</summary>
        public void CommitCrop()
        {
            // Commits the overlay image as it is, without cropping; with no image the overlay
            // simply closes.
            if (!string.IsNullOrWhiteSpace(CropImagePath)) SetFace(CropImagePath!);
            else CropVisible = false;
        }

        /// <summary>
        /// Only the path changes; HasObverse and HasReverse stay as they are, because the crop
        /// commands open the overlay only for a face that is already present.
        /// </summary>
        private void SetFace(string path)
        {
            if (_cropTarget == 0) ObversePhotoPath = path;
            else ReversePhotoPath = path;
            Status = L.T("IdStatusPhotoUpdated");
            CropVisible = false;
        }

        [RelayCommand]
        private async Task Identify()
        {
            if (!HasObverse && !HasReverse) return;
            IsRecognizing = true;
            HasCandidates = false;
            NoMatch = false;
            Candidates.Clear();
            Status = HasObverse && HasReverse ? L.T("IdStatusAnalyzingBoth") : L.T("IdStatusAnalyzingOne");

            // The paths are copied before any await, so a photo changed during the scan does not
            // mix inputs in this run.
            var obv = ObversePhotoPath;
            var rev = ReversePhotoPath;
            try
            {
                // Kataloğun TAMAMI taranır.
                var total = await _catalogue.CountAsync();
                // With an empty catalogue total is 0, and Math.Max keeps the requested page size
                // at 1.
                var coins = await _catalogue.GetPageAsync(0, Math.Max(1, total));
                // Coin types without images cannot be compared and are dropped here.
                var withImages = coins.Where(t => t.Images.Count > 0).ToList();
                // An image counts for the obverse unless its side is Reverse, and for the reverse
                // unless it is Obverse, so an image with any other side value appears in both
                // lists. Blank local paths are removed.
                var entries = withImages.Select(t => new CoinSidedEntry(
                    t.Id,
                    t.Images.Where(i => i.Side != ImageSide.Reverse).Select(i => i.LocalPath).Where(p => !string.IsNullOrWhiteSpace(p)).ToList(),
                    t.Images.Where(i => i.Side != ImageSide.Obverse).Select(i => i.LocalPath).Where(p => !string.IsNullOrWhiteSpace(p)).ToList()));
                // Ağır parmak izi hesabı arka planda; arayüz donmasın.
                var results = await Task.Run(() => _recognition.MatchTwoSided(obv, rev, entries, 6));

                // Each match is mapped back to its coin type by id, and ids not found are skipped.
                // ToDictionary throws on a duplicate id, which the catch below turns into the
                // failure status.
                var byId = withImages.ToDictionary(t => t.Id);
                foreach (var m in results)
                    if (byId.TryGetValue(m.CoinTypeId, out var t))
                        Candidates.Add(new RecognitionCandidate(t, m.Similarity));

                HasCandidates = Candidates.Count > 0;
                NoMatch = !HasCandidates;
                Status = HasCandidates
                    ? (HasObverse && HasReverse ? L.T("IdStatusMatchesBoth") : L.T("IdStatusMatchesOne"))
                    : L.T("IdStatusNoMatch");
            }
            catch
            {
                // Any exception ends with the failure status; HasCandidates and NoMatch keep the
                // false values set at the start.
                Status = L.T("IdStatusFailed");
            }
            finally
            {
                // Runs on every path, so the busy flag never stays set after a failure.
                IsRecognizing = false;
            }
        }

        [RelayCommand]
        private void SelectCandidate(RecognitionCandidate? candidate)
        {
            // A null parameter from the command binding is ignored.
            if (candidate is null) return;
            // ActivatorUtilities fills the detail view model's other constructor parameters from
            // the provider and passes the candidate's CoinTypeId as an extra argument.
            _navigation.Navigate(ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(_sp, candidate.CoinTypeId));
        }
    }
}
