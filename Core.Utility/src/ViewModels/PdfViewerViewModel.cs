/*
 * Holds a PDF stream, given at construction, for a viewer to bind to. Setting it goes through the
 * property, so a notification fires, and nothing here reads, rewinds or disposes the stream.
 */
using System.IO;
using System.Runtime.CompilerServices;
using Core.Utility.Custom;

namespace Core.Utility.ViewModels
{
    public class PdfViewerViewModel : ImpNotifyPropertyChangedBase
    {
        Stream _pdfDocumentStream;

        public PdfViewerViewModel(Stream pdfStream)
        {
            this.PdfDocumentStream = pdfStream;
        }

        public Stream PdfDocumentStream
        {
            get => _pdfDocumentStream;
            set
            {
                _pdfDocumentStream = value;
                OnPropertyChanged(nameof(PdfDocumentStream));
            }
        }
    }
}
