/*
 * Holds the Testimoni shapes: a stored record built on BaseDTO, an update body, and a public view.
 */
namespace TELVILIO.Manager.Models
{
    public class TestimoniDTO : BaseDTO
    {
        /// <summary>
        /// TestimoniID is an int while TestimoniUpdDTO.Id is a string, so moving a value between
        /// them needs a conversion.
        /// </summary>
        public int TestimoniID { get; set; }
        public string Nama { get; set; }
        public string Jurusan { get; set; }
        public string Universitas { get; set; }
        public string Pesan { get; set; }
        public string UrlImage { get; set; }
        public int? Seq { get; set; }
    }

    public class TestimoniUpdDTO
    {
        public string Id { get; set; }
        public string Nama { get; set; }
        public string Jurusan { get; set; }
        public string Universitas { get; set; }
        public string Pesan { get; set; }
        public string UrlImage { get; set; }
        public int? Seq { get; set; }
    }

    /// <summary>
    /// The public view drops the id and all audit fields but keeps Seq, which is nullable in every
    /// Testimoni shape.
    /// </summary>
    public class TestimoniPublicDTO
    {
        public string Nama { get; set; }
        public string Jurusan { get; set; }
        public string Universitas { get; set; }
        public string Pesan { get; set; }
        public string UrlImage { get; set; }
        public int? Seq { get; set; }
    }

}
