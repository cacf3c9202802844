/*
 * Programme types are numbered 0 to 30 in declaration order, matching the RDS programme type
 * codes. Reordering or inserting members would shift every later value, and no member has 31.
 */
namespace IXSALIA.Journal.SUP3Communication.Protocol.rds
{
    public enum RdsPtyValue
    {
        KeinPty = 0,
        Nachrichten,
        AktuelleInfo,
        ServiceProgramm,
        Sport,
        Bildung,
        HoerspielLiteratur,
        KulturGesellschaft,
        Wissenschaft,
        Unterhaltung,
        PopMusik,
        RockMusik,
        UnterhaltungMusik,
        LeichteKlassik,
        ErnsteKlassik,
        SpezielleMusik,
        Wetter,
        Wirtschaft,
        Kinderprogramm,
        Soziales,
        Religion,
        Anrufsendung,
        Reiseinformation,
        Freizeit,
        Jazz,
        CountryMusik,
        Landesmusik,
        OldiesMusik,
        Folklore,
        Feature,
        /// <summary>
        /// The last member takes 30.
        /// </summary>
        AlarmTest
    }
}
