/*
 * Decides which local language model file suits this computer, and downloads, locates, measures
 * and deletes those files in a "models" folder under the app data directory. Selection checks each
 * catalogue entry against free disk space on the app-data drive and total physical memory rounded
 * up to whole GiB. It then takes the largest entry that fits, falling back to the smallest. The
 * chosen id is persisted through SettingsService. Downloads stream into a ".part" file that can be
 * resumed with an HTTP Range request and is renamed to the final name only once the stream ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace BrimeVik.Services
{
    public class ModelProvisioningService
    {
        private readonly SettingsService _settingsService;

        /// <summary>
        /// One GiB (2^30 bytes), used for the memory thresholds and the low-disk threshold.
        /// </summary>
        private const long Gb = 1024L * 1024L * 1024L;

        public ModelProvisioningService(SettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        /// <summary>
        /// Catalogue of models. Its order does not affect selection, which sorts by
        /// ApproxSizeBytes. Every MinRamBytes is a whole multiple of Gb, so it compares cleanly
        /// with the rounded memory figure.
        /// </summary>
        public static readonly IReadOnlyList<ModelSpec> AllModels =
            new[]
            {
                // General studying - Qwen2.5-3B (best overall for most subjects)
                new ModelSpec(
                    Id: "qwen2.5-3b",
                    HfRepo: "Qwen/Qwen2.5-3B-Instruct-GGUF",
                    FileName: "qwen2.5-3b-instruct-q4_k_m.gguf",
                    ApproxSizeBytes: 2150000000L,
                    MinRamBytes: 8L * Gb,
                    Subjects: new[] { "General studying", "Writing" },
                    Blurb: "Well-rounded general tutor and writing helper."),

                // Coding - Qwen2.5-Coder-1.5B (best file balance for low-memory Windows PCs)
                new ModelSpec(
                    Id: "qwen2.5-coder-1.5b",
                    HfRepo: "Qwen/Qwen2.5-Coder-1.5B-Instruct-GGUF",
                    FileName: "qwen2.5-coder-1.5b-instruct-q4_k_m.gguf",
                    ApproxSizeBytes: 1120000000L,
                    MinRamBytes: 4L * Gb,
                    Subjects: new[] { "Computer Science", "Coding" },
                    Blurb: "Lightweight model tuned for programming help."),

                // Language subjects - Qwen3-1.7B (best for ELA, Spanish, French, Social Science)
                new ModelSpec(
                    Id: "qwen3-1.7b",
                    HfRepo: "Qwen/Qwen3-1.7B-GGUF",
                    FileName: "Qwen3-1.7B-Q4_K_M.gguf",
                    ApproxSizeBytes: 1400000000L,
                    MinRamBytes: 8L * Gb,
                    Subjects: new[] { "ELA", "Spanish", "French", "Social Science" },
                    Blurb: "Strong at reading, writing, and language learning."),

                // Math & Science - Phi-3.5-mini (best at STEM reasoning, still very safe)
                new ModelSpec(
                    Id: "phi-3.5-mini",
                    HfRepo: "bartowski/Phi-3.5-mini-instruct-GGUF",
                    FileName: "Phi-3.5-mini-instruct-Q4_K_M.gguf",
                    ApproxSizeBytes: 2390000000L,
                    MinRamBytes: 8L * Gb,
                    Subjects: new[] { "Math", "Science" },
                    Blurb: "Best at STEM reasoning and step-by-step logic."),

                // Low-RAM fallback - Llama-3.2-3B (for computers with less memory)
                new ModelSpec(
                    Id: "llama-3.2-3b",
                    HfRepo: "bartowski/Llama-3.2-3B-Instruct-GGUF",
                    FileName: "Llama-3.2-3B-Instruct-Q4_K_M.gguf",
                    ApproxSizeBytes: 2020000000L,
                    MinRamBytes: 4L * Gb,
                    Subjects: new[] { "General studying" },
                    Blurb: "Fast, low-memory model with strong safety guardrails."),

                // Very minimal fallback - Llama-3.2-1B (smallest and fastest option)
                new ModelSpec(
                    Id: "llama-3.2-1b",
                    HfRepo: "bartowski/Llama-3.2-1B-Instruct-GGUF",
                    FileName: "Llama-3.2-1B-Instruct-Q4_K_M.gguf",
                    ApproxSizeBytes: 770000000L,
                    MinRamBytes: 4L * Gb,
                    Subjects: new[] { "General studying" },
                    Blurb: "Smallest and fastest option, best for older or low-RAM computers."),
            };

        public string ModelFolder
            => Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "models");

        public string GetModelPath(ModelSpec spec)
            => Path.Combine(ModelFolder, spec.FileName);

        public bool IsModelDownloaded(ModelSpec spec)
            => File.Exists(GetModelPath(spec));

        /// <summary>
        /// Each IsSupportedOnThisMachine call queries disk and memory again, so one selection makes
        /// one query per entry. With 8 GiB and 2.2e9 bytes free, only the 2.39e9 entry is excluded,
        /// and the 2.15e9 entry (qwen2.5-3b) wins. With 4 GiB, only the 4 GiB entries remain, and
        /// llama-3.2-3b wins at 2.02e9.
        /// </summary>
        public ModelSpec SelectModelForThisMachine()
        {
            var best = AllModels
                .Where(IsSupportedOnThisMachine)
                .OrderByDescending(m => m.ApproxSizeBytes)
                .FirstOrDefault();

            // Reached when nothing fits, including when a disk or memory query failed and returned
            // 0. The smallest entry is then llama-3.2-1b at 770,000,000 bytes.
            return best ?? AllModels.OrderBy(m => m.ApproxSizeBytes).First();
        }

        public bool IsSupportedOnThisMachine(ModelSpec spec)
        {
            long freeDisk = GetFreeDiskSpaceBytes();
            // The reported total sits a little under the installed memory, since the firmware
            // reserves some, so it is rounded up to whole GiB: 7.8 GiB on an 8 GB machine counts as 8.
            long ram = (GetTotalPhysicalMemoryBytes() + Gb - 1) / Gb * Gb;
            // The disk check uses the full approximate size even when a partial download already
            // occupies part of it.
            return freeDisk >= spec.ApproxSizeBytes && ram >= spec.MinRamBytes;
        }

        /// <summary>
        /// An unset id, or one no longer in the catalogue, is replaced by the machine
        /// recommendation, and that choice is saved. Whether the file is downloaded is not checked
        /// here.
        /// </summary>
        public ModelSpec GetActiveModel()
        {
            string? id = _settingsService.ActiveModelId;
            ModelSpec? found = id != null
                ? AllModels.FirstOrDefault(m => m.Id == id)
                : null;
            if (found != null)
                return found;

            ModelSpec recommended = SelectModelForThisMachine();
            _settingsService.ActiveModelId = recommended.Id;
            return recommended;
        }

        /// <summary>
        /// The id is stored unchecked, and an id missing from AllModels is replaced on the next
        /// GetActiveModel call.
        /// </summary>
        public void SetActiveModel(string id)
        {
            _settingsService.ActiveModelId = id;
        }

        public async Task EnsureModelExistsAsync(ModelSpec spec, Action<double>? progressCallback = null, CancellationToken ct = default)
        {
            if (IsModelDownloaded(spec))
                return;

            Directory.CreateDirectory(ModelFolder);
            string modelPath = GetModelPath(spec);
            string tempPath = modelPath + ".part";

            // The length of an existing partial file is the byte offset to resume from.
            long resumeFrom = File.Exists(tempPath) ? new FileInfo(tempPath).Length : 0L;

            using var client = new HttpClient();
            using var request = new HttpRequestMessage(HttpMethod.Get, spec.DownloadUrl);
            if (resumeFrom > 0)
                request.Headers.Range = new RangeHeaderValue(resumeFrom, null);

            // ResponseHeadersRead lets the body be streamed rather than buffered in memory.
            using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
            response.EnsureSuccessStatusCode();

            // A server that ignores Range answers 200 with the whole file. The offset is then
            // reset, and FileMode.Create below truncates the partial file so nothing is written
            // twice.
            bool isResuming = resumeFrom > 0 && response.StatusCode == System.Net.HttpStatusCode.PartialContent;
            if (!isResuming)
                resumeFrom = 0;

            long? contentLength = response.Content.Headers.ContentLength;
            // For a 206 response, Content-Length counts only the remaining bytes, so the earlier
            // bytes are added back. For example, 1,000,000 present plus 1,150,000,000 sent gives
            // 1,151,000,000. An unknown length gives -1 and disables progress reports.
            long totalBytes = contentLength == -1 || contentLength == null ? -1 : resumeFrom + contentLength.Value;
            FileMode fileMode = resumeFrom > 0 && isResuming ? FileMode.Append : FileMode.Create;

            await using var downloadStream = await response.Content.ReadAsStreamAsync(ct);
            await using var fileStream = new FileStream(tempPath, fileMode, FileAccess.Write, FileShare.None, 8192, true);

            var buffer = new byte[81920];
            // Counting starts at the resume offset so progress reflects the whole file. The
            // callback receives a 0–100 value after each chunk of up to 81,920 bytes.
            long totalRead = resumeFrom;
            int read;
            // Cancellation or a network error throws out of this loop and leaves the ".part" file
            // in place for a later resume.
            while ((read = await downloadStream.ReadAsync(buffer, ct)) > 0)
            {
                await fileStream.WriteAsync(buffer.AsMemory(0, read), ct);
                totalRead += read;
                if (totalBytes != -1)
                    progressCallback?.Invoke((double)totalRead / totalBytes * 100.0);
            }

            // The final name appears only after the whole stream has been written, and
            // IsModelDownloaded checks only that name, so an interrupted download is never treated
            // as complete. The file is closed first, since Windows does not rename an open file.
            await fileStream.DisposeAsync();
            // overwrite replaces any file that appeared at the final path in the meantime.
            File.Move(tempPath, modelPath, overwrite: true);
        }

        private const long LowDiskWarningThresholdBytes = 2L * Gb;

        /// <summary>
        /// Returns the bytes left after a full download only when that is under 2 GiB, otherwise
        /// null. The value can be negative. With 3.5e9 free and the 2.39e9 model, it returns
        /// 1.11e9. A failed disk query counts as 0 free, giving a negative result.
        /// </summary>
        public long? GetLowDiskWarningRemainingBytes(ModelSpec spec)
        {
            long freeDisk = GetFreeDiskSpaceBytes();
            long remaining = freeDisk - spec.ApproxSizeBytes;
            return remaining < LowDiskWarningThresholdBytes ? remaining : null;
        }

        /// <summary>
        /// Estimates progress from the partial file size against the approximate size, e.g.
        /// 1,075,000,000 of 2,150,000,000 gives 50. It is capped at 99 so only the renamed final
        /// file counts as complete. Empty or missing partial files give null.
        /// </summary>
        public double? GetPartialDownloadPercent(ModelSpec spec)
        {
            string tempPath = GetModelPath(spec) + ".part";
            if (!File.Exists(tempPath))
                return null;

            long present = new FileInfo(tempPath).Length;
            if (present <= 0 || spec.ApproxSizeBytes <= 0)
                return null;

            return Math.Min(99.0, (double)present / spec.ApproxSizeBytes * 100.0);
        }

        /// <summary>
        /// Removes both the finished file and any partial download, so a later download starts from
        /// zero.
        /// </summary>
        public void DeleteModel(ModelSpec spec)
        {
            string modelPath = GetModelPath(spec);
            if (File.Exists(modelPath))
                File.Delete(modelPath);
            string tempPath = modelPath + ".part";
            if (File.Exists(tempPath))
                File.Delete(tempPath);
        }

        /// <summary>
        /// Measures the drive that holds the app data directory. Any exception yields 0, which
        /// makes every model unsupported.
        /// </summary>
        private static long GetFreeDiskSpaceBytes()
        {
            try
            {
                string driveRoot = Path.GetPathRoot(Microsoft.Maui.Storage.FileSystem.AppDataDirectory)
                    ?? Path.GetTempPath();
                var driveInfo = new DriveInfo(driveRoot);
                return driveInfo.AvailableFreeSpace;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// The field order and widths mirror the native memory status structure that
        /// GlobalMemoryStatusEx fills, so they must not be reordered.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        /// <summary>
        /// Where kernel32 is unavailable, the call throws, and the catch below turns that into 0.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);

        private static long GetTotalPhysicalMemoryBytes()
        {
            try
            {
                var mem = new MEMORYSTATUSEX
                {
                    dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX))
                };
                if (GlobalMemoryStatusEx(ref mem))
                    return (long)mem.ullTotalPhys;
            }
            catch { }
            // A 0 result rounds to 0 GiB, so no model passes the memory check and selection falls
            // back to the smallest entry.
            return 0;
        }
    }
}
