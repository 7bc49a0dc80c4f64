/*
 * Describes the bot and channel settings shown to an admin. The bot token itself is not carried,
 * only whether one is set and a masked form of it.
 */
using System.Collections.Generic;

namespace SelneVo.Suki.Models;

public sealed class AdminBotConfigData
{
    public bool TelegramBotTokenSet { get; set; }
    public string TelegramBotTokenMasked { get; set; } = "";
    public string TelegramBotUsername { get; set; } = "";
    public bool TelegramBotEnabled { get; set; }
    public bool TelegramChannelEnabled { get; set; }
    /// <summary>
    /// The channel id and the batch interval of 5 seconds are defaults that remain when the
    /// received data omits them.
    /// </summary>
    public string TelegramChannelId { get; set; } = "@SelneVoOfficial";
    public List<string> TelegramChannelEvents { get; set; } = new();
    public int TelegramChannelBatchSeconds { get; set; } = 5;
    public string SystemNotice { get; set; } = "";
}
