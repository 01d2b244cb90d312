/*
 * Imports questions from a zip file. CopyFiles extracts the zip and records the first spreadsheet
 * in instance state. It returns the other files. Import must run afterwards on the same instance.
 * It reads that spreadsheet and uses SetImage to rewrite every text cell, so image file names
 * point to web paths. Only files whose WebPath the caller has filled in are substituted.
 */
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Handlers;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

namespace TELVILIO.API.Handler
{
    /// <summary>
    /// import soal dari file zip: satu file excel soal beserta file gambar yang disebut di dalamnya
    /// </summary>
    public class ZipImageHandler
    {
        /// <summary>
        /// Stays null when the zip has no .xls/.xlsx file, which makes Import throw. Once set,
        /// later spreadsheets do not replace it.
        /// </summary>
        private string excelPath;

        /// <summary>
        /// ekstrak isi zip ke folder tujuan, kembalikan file selain excel soal
        /// </summary>
        public List<ZipImageFile> CopyFiles(string zipPath, string destinationFolder)
        {
            var result = new List<ZipImageFile>();
            string root = Path.GetFullPath(destinationFolder);
            Directory.CreateDirectory(root);

            using (var archive = ZipFile.OpenRead(zipPath))
            {
                foreach (var entry in archive.Entries)
                {
                    // Directory entries have an empty Name and are skipped.
                    if (string.IsNullOrEmpty(entry.Name) || entry.FullName.StartsWith("__MACOSX", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    string fullPath = Path.GetFullPath(Path.Combine(root, entry.FullName));
                    // Adding the separator stops a sibling folder such as "out2" passing as root
                    // "out". An entry like "../x" resolves outside the root and throws.
                    if (!fullPath.StartsWith(root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                    {
                        throw new ApiException("Isi file zip tidak valid");
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                    entry.ExtractToFile(fullPath, true);

                    // Lower-casing lets ".XLSX" match too. The spreadsheet is extracted but not
                    // returned.
                    string extension = Path.GetExtension(entry.Name).ToLower();
                    if (extension == ".xls" || extension == ".xlsx")
                    {
                        if (excelPath == null)
                        {
                            excelPath = fullPath;
                        }
                        continue;
                    }

                    result.Add(new ZipImageFile
                    {
                        RawName = entry.Name,
                        FullPath = fullPath
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// baca excel soal dari zip, nama file gambar di dalam sel diganti dengan alamat web gambar
        /// </summary>
        public DataTable Import(List<ZipImageFile> imageFiles)
        {
            if (excelPath == null)
            {
                throw new ApiException("File excel soal tidak ditemukan di dalam file zip");
            }

            var excelHandler = new ExcelHandler();
            DataTable dt = excelHandler.Import(excelPath);

            // Longer names are processed first, so a longer name is replaced before a shorter name
            // it contains.
            var images = imageFiles.Where(x => !string.IsNullOrEmpty(x.WebPath)).OrderByDescending(x => x.RawName.Length).ToList();
            foreach (DataRow row in dt.Rows)
            {
                foreach (DataColumn col in dt.Columns)
                {
                    // Non-string cells, such as numbers or DBNull, give null here and stay
                    // unchanged.
                    var text = row[col] as string;
                    if (!string.IsNullOrEmpty(text))
                    {
                        row[col] = SetImage(text, images);
                    }
                }
            }

            return dt;
        }

        private string SetImage(string text, List<ZipImageFile> images)
        {
            foreach (var image in images)
            {
                // Escaping makes dots in the name match literally.
                string name = Regex.Escape(image.RawName);

                // nama file di dalam atribut src: ganti alamatnya saja
                text = Regex.Replace(text, "(src\\s*=\\s*[\"']?)[^\"'\\s>]*?" + name, "${1}" + image.WebPath, RegexOptions.IgnoreCase);

                // nama file lepas di dalam teks: ganti dengan tag gambar
                text = Regex.Replace(text, "(?<![\\w./\\\\-])" + name + "(?![\\w-])", "<img src=\"" + image.WebPath + "\" />", RegexOptions.IgnoreCase);
            }
            return text;
        }
    }
}
