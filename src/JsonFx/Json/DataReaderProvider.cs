/*
 * Maps content types to data readers, ignoring case. Find reduces a Content-Type header with
 * DataWriterProvider.ParseMediaType and returns null when no reader matches.
 */
namespace JsonFx.Json {
    using System;
    using System.Collections.Generic;

    public class DataReaderProvider : IDataReaderProvider {
        private readonly IDictionary<string, IDataReader> ReadersByMime = new Dictionary<string, IDataReader>(StringComparer.OrdinalIgnoreCase);

        public DataReaderProvider(IEnumerable<IDataReader> readers) {
            if (readers != null) {
                foreach (IDataReader reader in readers) {
                    if (!string.IsNullOrEmpty(reader.ContentType)) {
                        // Readers with a null or empty content type are skipped. A later reader
                        // for the same type replaces the earlier one.
                        this.ReadersByMime[reader.ContentType] = reader;
                    }
                }
            }
        }

        public IDataReader Find(string contentTypeHeader) {
            string key = DataWriterProvider.ParseMediaType(contentTypeHeader);
            if (this.ReadersByMime.ContainsKey(key)) {
                return this.ReadersByMime[key];
            }
            return null;
        }
    }
}
