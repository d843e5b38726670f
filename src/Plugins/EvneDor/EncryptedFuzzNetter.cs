/*
 * Extends BasicFuzzNetter so that request bodies and response bodies can be XORed with a byte
 * stream driven by a key. A FuzzNetRandom seeded from the clock is advanced each time headers are
 * built. When EncryptionEnabled is set, its seed hash goes out in the obfusc header and is used as
 * the key for the UTF-8 request bytes. Responses that carry an OBFUSC header are XORed with that
 * header's value before UTF-8 decoding and the base JSON handling.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using System;
using System.Text;

namespace EvneDor {
    public class EncryptedFuzzNetter : BasicFuzzNetter {

        private FuzzNetRandom ObfuscKeyGenerator = new FuzzNetRandom();
        public bool EncryptionEnabled;

        public EncryptedFuzzNetter(List<string> endPointUrls) : base(endPointUrls) {
            SeedObfuscKeyGenerator ();
        }

        public EncryptedFuzzNetter(List<string> endPointUrls, Options defaultOptions) : base(endPointUrls, defaultOptions) {
            SeedObfuscKeyGenerator ();
        }

        /// <summary>
        /// Splits the 64-bit tick count into two 32-bit halves. For example, ticks
        /// 0x0000000100000002 give lower 2 and upper 1, so the seed is {2, 1, 2, 1}. The product
        /// wraps under default unchecked arithmetic.
        /// </summary>
        private void SeedObfuscKeyGenerator() {
            long ticks = System.DateTime.Now.Ticks;
            
            int upper = (int)((ticks >> 32) & 0xFFFFFFFFL);
            int lower = (int)(ticks & 0xFFFFFFFFL);

            ObfuscKeyGenerator.ReSeed(new int[] { lower, upper, (lower * upper), (lower - upper) });
        }

        public override void HandleResponses(WWW www, FuzzNetRequest[] requests, Options options) {
            byte[] responseBytes = www.bytes;
            
            // Only responses that carry this header are transformed. Any other body is decoded as
            // plain UTF-8.
            if (www.responseHeaders.ContainsKey("OBFUSC")) {
                Encrypt(responseBytes, www.responseHeaders["OBFUSC"]);
            }

            System.Text.UTF8Encoding utf8Encoding = new System.Text.UTF8Encoding();
            string responseString = utf8Encoding.GetString(responseBytes);

            HandleResponses(responseString, requests, options);
        }

        protected virtual string GetEncryptionKey() {
            return ObfuscKeyGenerator.ExportSeedHash();
        }

        /// <summary>
        /// Base Send calls PopulateRequestHeaders before this method and makes no Next call in
        /// between, so the key used here is taken from the same generator state as the obfusc
        /// header.
        /// </summary>
        protected override byte[] GenerateRequestBytes(string requestString) {
            byte[] bytes = base.GenerateRequestBytes(requestString);

            if (EncryptionEnabled)
                Encrypt(bytes, GetEncryptionKey());

            return bytes;
        }

        /// <summary>
        /// XOR is its own inverse, so this one in-place routine both encodes requests and decodes
        /// responses. The generator restarts from the key on each call. Each group of four bytes
        /// uses one NextAsBytes draw: bytes 0–3 take the first draw and bytes 4–7 take the next.
        /// </summary>
        private void Encrypt(byte[] bytes, string key) {
            FuzzNetRandom r = new FuzzNetRandom();
            r.ReSeed(key);
            byte[] obfuscationChars = null;
            for(int i = 0; i < bytes.Length; i++) {
                if(i % 4 == 0) {
                    obfuscationChars = r.NextAsBytes();
                }
                
                bytes[i] = (byte)(bytes[i] ^ obfuscationChars[i % 4]);
            }
        }

        /// <summary>
        /// Next runs on every header build, even with EncryptionEnabled off, so each request moves
        /// the generator forward one step.
        /// </summary>
        public override void PopulateRequestHeaders(Dictionary<string, string> headers, Options options) {
            base.PopulateRequestHeaders(headers, options);

            // Keyword is "obfusc"

            // guarenteed to have like a sequence of seeds between the client and server and we can use that
            // as an encryption key
            ObfuscKeyGenerator.Next();

            if (EncryptionEnabled) {
                headers["obfusc"] = GetEncryptionKey();
            }
        }
    }
}
