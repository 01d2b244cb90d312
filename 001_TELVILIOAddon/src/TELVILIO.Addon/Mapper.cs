/*
 * Registers the AutoMapper maps the addon uses to copy and reshape its models: same-type maps for
 * copying, entity-to-view maps for reads, and update-to-entity maps for writes. PritenoService
 * builds its mapper from this profile in its constructor, so any pair of types it maps must be
 * registered here.
 */
using AutoMapper;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Model;

namespace TELVILIO.Addon
{
    public class MappingProfileAddon : Profile
    {
        public MappingProfileAddon()
        {
            // Null source members come through as null instead of being replaced by new empty
            // destination objects or collections.
            AllowNullDestinationValues = true;
            // Same-type maps let one instance be copied member by member onto another of its
            // class.
            CreateMap<TELVILIO.Addon.Obsato.Model.PaketProgram, TELVILIO.Addon.Obsato.Model.PaketProgram>();
            CreateMap<TELVILIO.Addon.Obsato.Model.Promo, TELVILIO.Addon.Obsato.Model.Promo>();

            CreateMap<TELVILIO.Addon.Priteno.Model.PaketProgram, TELVILIO.Addon.Priteno.Model.PaketProgram>();

            CreateMap<TELVILIO.Addon.Demo.Model.PaketProgram, TELVILIO.Addon.Demo.Model.PaketProgram>();

            CreateMap<TELVILIO.Addon.Pelravik.Model.PaketProgram, TELVILIO.Addon.Pelravik.Model.PaketProgram>();

            // Views are filled by matching member names; in Priteno the view subclasses the
            // entity, so its extra list and date stay unset here and its name properties are
            // computed.
            CreateMap<TELVILIO.Addon.Obsato.Model.PaketProgram, TELVILIO.Addon.Obsato.Model.PaketProgramView>();
            CreateMap<TELVILIO.Addon.Obsato.Model.Promo, TELVILIO.Addon.Obsato.Model.PromoView>();
            CreateMap<TELVILIO.Addon.Obsato.Model.PromoDetail, TELVILIO.Addon.Obsato.Model.PromoDetailView>();
            CreateMap<TELVILIO.Addon.Priteno.Model.PaketProgram, TELVILIO.Addon.Priteno.Model.PaketProgramView>();
            CreateMap<TELVILIO.Addon.Demo.Model.PaketProgram, TELVILIO.Addon.Demo.Model.PaketProgramView>();
            CreateMap<TELVILIO.Addon.Pelravik.Model.PaketProgram, TELVILIO.Addon.Pelravik.Model.PaketProgramView>();

            // Unqualified names resolve through the Global.Dtos and Global.Model usings.
            CreateMap<PaketProgram, PaketProgram>();
            CreateMap<Promo, Promo>();

            CreateMap<PaketProgram, PaketProgramView>();
            CreateMap<Promo, PromoView>();
            CreateMap<PromoDetail, PromoDetailView>();

            CreateMap<TryoutKu, TryoutKuView>();

            CreateMap<PaketProgramVideo, PaketProgramVideoView>();
            CreateMap<Tag, TagView>();

            // Update shapes map onto stored types so incoming edits can fill an entity.
            CreateMap<PaketProgramDetailUpdate, PaketProgramDetail>();

            CreateMap<Mentor, MentorView>();

            CreateMap<PaketProgramVideoUpdate, PaketProgramVideo>();
            CreateMap<PaketProgramVideo, PaketProgramVideoView>();
            CreateMap<PaketProgramVideoMateri, PaketProgramVideoMateriView>();

            CreateMap<PaketProgramStreamingUpdate, PaketProgramStreaming>();
            CreateMap<PaketProgramStreaming, PaketProgramStreamingView>();
            CreateMap<PaketProgramStreamingMateri, PaketProgramStreamingMateriView>();

            CreateMap<PaketProgramBeli, PaketProgramBeliDTO>();
            CreateMap<DaftarResi, DaftarResiView>();
        }
    }

}
