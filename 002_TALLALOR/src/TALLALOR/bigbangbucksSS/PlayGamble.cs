namespace TALLALOR.bigbangbucksSS {
    public class PlayGamble : PMPlayGamble<Screens> { }
}
