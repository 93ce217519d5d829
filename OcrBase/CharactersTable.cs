/*
 * Maps characters to network output positions by linear search. A character listed twice resolves
 * to its first match, and an absent one gives -1. The constructor and GetArray share the caller's
 * array, so changes to it show through.
 */
namespace OcrBase {
    public class CharactersTable {
        char[] Values;

        public CharactersTable(char[] characters) {
            this.Values = characters;
        }

        public int GetCharacterIndex(char c) {
            for (int i = 0; i < Values.Length; ++i) {
                if (Values[i] == c)
                    return i;
            }
            return -1;
        }

        public char GetCharacter(int index) {
            return Values[index];
        }

        public char[] GetArray() {
            return Values;
        }

        public int CharactersCount {
            get {
                return Values.Length;
            }
        }
    }
}
