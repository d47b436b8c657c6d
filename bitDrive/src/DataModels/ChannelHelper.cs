/*
 * Turns a channel key into that channel's 1-based position among the enabled output channels, as
 * "n" for a plain channel or "n/m" for a channel that opens a bridge.
 */
namespace DataModels
{
    public static class ChannelHelper
    {
        /// <summary>
        /// Подсчет количества каналов, участвующих в мостовых соединениях и простых (одиночных) соединениях.
        /// </summary>
        /// <param name="key">Ключ выходного канала.</param>
        /// <param name="outputChannelsList">Выходной канал.</param>
        /// <returns>Возвращает номер выходного канала и подключенный к нему канал(-ы).</returns>
        public static string OutputChannelNumber(byte key, COutputChannel[] outputChannelsList)
        {
            byte index = 0;
            byte keyBridge = 0;
            byte bridgeCounter = 0;
            byte bridgeConfiguration = 0;

            if (outputChannelsList != null)
            {
                for (int i = 0; i < outputChannelsList.Length; i++)
                {
                    // Entries with IsEnabled 254 are skipped and get no number, so they do not
                    // shift the positions of later channels.
                    if (outputChannelsList[i].IsEnabled != 254)
                    {
                        index++;

                        // A channel with Bridge 1 and a nonzero BridgeConfiguration opens a
                        // bridge; its key and its partner's key stay remembered until the next
                        // such channel.
                        if ((outputChannelsList[i].BridgeConfiguration != 0) && (outputChannelsList[i].Bridge == 1))
                        {
                            keyBridge = outputChannelsList[i].Key;
                            bridgeConfiguration = outputChannelsList[i].BridgeConfiguration;
                        }

                        if (outputChannelsList[i].Key == keyBridge && outputChannelsList[i].Key == key)
                        {
                            bridgeCounter = index;
                            // m counts array positions up to the partner, disabled entries
                            // included; enabled keys 10 and 11 with 10 bridged to 11 give "1/2".
                            // With no partner it counts to the end of the array.
                            for (int j = i + 1; j < outputChannelsList.Length; j++)
                            {
                                bridgeCounter++;
                                if (outputChannelsList[j].Key == bridgeConfiguration)
                                {
                                    break;
                                }
                            }

                            return (index.ToString() + "/" + bridgeCounter.ToString());
                        }
                        // Найден канал прозвучивания
                        if ((outputChannelsList[i].Key == key))
                        {
                            return index.ToString();
                        }
                    }
                }
            }
            // A null list or an unmatched key yields an empty string.
            return "";
        }
    }
}
