/*
 * Uploads files through Bahan.Unggah as multipart and fetches them back through Api.Send, using
 * only the path part of the URL the API returns. Images drawn as PNG by Bahan.Gambar are expected
 * back as JPEG of the same 12 by 8 size. The Jpeg helper checks that both by the content type
 * header and by decoding the body. The tests cover question media listed by type number, an e-book
 * cover and PDF read by a student, gallery images deleted one by one, and tenant files whose type
 * list drops a deleted file and which refuse a 600 KB upload.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J24 question media, J26 e-books, J27 gallery, J28 tenant files: uploaded as multipart, served without a token
    public class BerkasTests
    {
        /// <summary>
        /// Fails the test unless the response both declares image/jpeg and decodes as JPEG, and
        /// returns the image so callers can check its size.
        /// </summary>
        private static Image Jpeg(HttpResponseMessage response)
        {
            Assert.Equal("image/jpeg", response.Content.Headers.ContentType.MediaType);
            var image = Image.FromStream(response.Content.ReadAsStreamAsync().Result);
            Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
            return image;
        }

        [Fact]
        public void QuestionImageIsListedByItsTypeAndServedAsJpeg()
        {
            // A random type number from 1000 upward keeps this run's files apart from other
            // uploads, so listing by this type returns only the two files sent here.
            var tipe = new Random().Next(1000, int.MaxValue).ToString();
            // Both file names carry the same PNG bytes, and the trailing pair is sent as the form
            // field Type with value tipe.
            var uids = Bahan.Unggah("/api/Soalfile/files", new[] { "grafik.png", "tabel.png" }, Bahan.Gambar(), "image/png", "Type", tipe)["data"].Select(f => (string)f["uniqueID"]);
            var files = Api.Call(HttpMethod.Get, "/api/Soalfile/type/" + tipe)["data"].OrderBy(f => (string)f["nama"]).ToList();
            // Names come back without their extension. Ordering by name makes the compare
            // independent of list order.
            Assert.Equal(new[] { "grafik", "tabel" }, files.Select(f => (string)f["nama"]));
            Assert.Equal(uids.OrderBy(u => u), files.Select(f => (string)f["uniqueID"]).OrderBy(u => u));

            // webPath is a full URL, so only its path is sent. Each served image must keep the 12
            // by 8 size Bahan.Gambar drew.
            foreach (var file in files) Assert.Equal(new Size(12, 8), Jpeg(Api.Send(HttpMethod.Get, new Uri((string)file["webPath"]).AbsolutePath)).Size);
        }

        [Fact]
        public void EbookGetsACoverAndAPdfThatItsClassReads()
        {
            var judul = Api.Unique("Buku ");
            int id = (int)Api.Call(HttpMethod.Post, "/api/ebook", new { PelajaranID = Bahan.Pelajaran(), KelasID = 1, TahunAjaranID = 1, Judul = judul })["data"]["ebookID"];
            // In this test, path segment 1 takes the cover image and segment 2 the PDF.
            var cover = Bahan.Unggah("/api/ebook/" + id + "/1", "sampul.png", Bahan.Gambar(), "image/png")["data"].Single();
            // A tiny body starting with the PDF header. Unlike the images, it must come back byte
            // for byte.
            var pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n%%EOF\n");
            Bahan.Unggah("/api/ebook/" + id + "/2", "isi.pdf", pdf, "application/pdf");

            int siswaId;
            var siswa = Bahan.Siswa(out siswaId);
            // The student made by Bahan.Siswa finds the book by its unique title, and the listing
            // carries both the cover and the file URLs.
            var buku = Api.Call(HttpMethod.Post, "/api/ebook/get", new { PageIndex = 1, PageSize = 5, Keyword = judul, Filters = new object[0] }, siswa)["data"]["records"].Single();
            Assert.Equal((string)cover["webPath"], (string)buku["webPathCover"]);
            Jpeg(Api.Send(HttpMethod.Get, new Uri((string)buku["webPathCover"]).AbsolutePath));
            Assert.Equal(pdf, Api.Send(HttpMethod.Get, new Uri((string)buku["webPathFile"]).AbsolutePath).Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void GalleryImageIsServedAndDeleted()
        {
            var nama = Api.Unique("Galeri ");
            Api.Call(HttpMethod.Post, "/api/galeri", new { Nama = nama, Type = "Foto" });
            // The create call's result is not used for the id, so the 20 newest galleries, sorted
            // by id descending, are searched for the unique name.
            int id = (int)Api.Call(HttpMethod.Get, "/api/galeri?PageIndex=1&PageSize=20&SortCol=GaleriID&SortDir=desc")["data"]["records"].First(g => (string)g["nama"] == nama)["galeriID"];
            var fotos = Bahan.Unggah("/api/galeri/" + id + "/files", new[] { "depan.png", "belakang.png" }, Bahan.Gambar(), "image/png")["data"].ToList();
            Assert.Equal(fotos.Select(f => (string)f["uniqueID"]).OrderBy(u => u), Api.Call(HttpMethod.Get, "/api/galeri/" + id)["data"]["galeriFiles"].Select(f => (string)f["uniqueID"]).OrderBy(u => u));
            foreach (var foto in fotos) Jpeg(Api.Send(HttpMethod.Get, new Uri((string)foto["webPath"]).AbsolutePath));

            // A delete by the MAX administrator answers NotFound, and the count below shows both
            // images remain.
            Assert.Equal(System.Net.HttpStatusCode.NotFound, Api.Send(HttpMethod.Delete, "/api/galeri/image/delete?id=" + fotos[0]["galeriFileID"], null, Api.Login("admin#MAX")).StatusCode);
            Assert.Equal(2, Api.Call(HttpMethod.Get, "/api/galeri/" + id)["data"]["galeriFiles"].Count());
            foreach (var foto in fotos) Api.Call(HttpMethod.Delete, "/api/galeri/image/delete?id=" + foto["galeriFileID"]);
            Assert.Empty(Api.Call(HttpMethod.Get, "/api/galeri/" + id)["data"]["galeriFiles"]);
            // The gallery is deleted only after its images, and reading it afterwards gives null
            // data.
            Api.Call(HttpMethod.Delete, "/api/galeri?id=" + id);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/galeri/" + id)["data"]);
        }

        [Fact]
        public void TenantFileLeavesTheCachedTypeListWhenDeletedAndLargeFilesAreRefused()
        {
            // Type 12 is fixed and can hold files from other runs, so the upload is found by its
            // uniqueID rather than by count.
            var uid = (string)Bahan.Unggah("/api/otherfile/files", "banner.png", Bahan.Gambar(), "image/png", "Type", "12")["data"].Single()["uniqueID"];
            int id = (int)Api.Call(HttpMethod.Get, "/api/otherfile/type/12")["data"].Single(f => (string)f["uniqueID"] == uid)["otherFileID"];
            Jpeg(Api.Send(HttpMethod.Get, "/api/otherfile/" + uid));

            Api.Call(HttpMethod.Delete, "/api/otherfile?id=" + id);
            // Right after the delete, the type listing must no longer contain the file.
            Assert.DoesNotContain(uid, Api.Call(HttpMethod.Get, "/api/otherfile/type/12")["data"].Select(f => (string)f["uniqueID"]));
            // 600 KB of zero bytes is over the 500 KB limit named in the refusal message.
            var besar = Bahan.Unggah("/api/otherfile/files", "besar.pdf", new byte[600 * 1024], "application/pdf", "Type", "12");
            Assert.Equal("Ukuran file maksimal yang diizinkan adalah 500 KB.", (string)besar["message"]);
        }
    }
}
