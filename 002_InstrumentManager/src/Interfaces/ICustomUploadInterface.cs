/*
 * Defines a transfer service for an Instrument, with automatic upload and download flags,
 * asynchronous bool-returning upload and download, and progress reporting through an event and two
 * methods.
 */
using InstrumentManager.Models;
using System;
using System.Threading.Tasks;

namespace InstrumentManager.Interfaces
{
    public interface ICustomUploadInterface
    {
        Instrument Instrument { get; set; }

        bool AutoUpload { get; }

        bool AutoDownload { get; }

        Task<bool> Upload();
        /// <summary>
        /// isInit defaults to false, so a plain Download() call passes false.
        /// </summary>
        Task<bool> Download(bool isInit = false);

        event EventHandler ProgressChangedRequest;

        void OnProgressChangedRequest(double value);

        void OnMinorProgressChangedRequest(double val);
    }
}
