/*
 * Extension that turns a domain Card into a TaskCardDto for the API, with the lane title supplied
 * by the caller. Scalar fields are copied directly, while dates, priority, user ids, tags, the
 * custom icon id and the external link are converted. Optional values are set only when present,
 * so absent ones stay null rather than becoming empty strings or lists.
 */
using System;
using System.Linq;
using JalvaLix.Core.API.DTO;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.Maps
{
	public static class TaskCardMap
	{
		public static TaskCardDto ToTaskCard(this Card card, string lane)
		{
			var dto = new TaskCardDto();
			dto.typeId = card.Type.Id.ToString();
			dto.index = card.Index;
			dto.title = card.Title;
			dto.description = card.Description;
			dto.laneTitle = lane;
			DateTime plannedStart;
			// A date that CardHelper cannot parse leaves plannedStart null; a parsed one is
			// written as year-month-day only.
			if(CardHelper.TryParseDate(card, card.StartDate, out plannedStart))
			{
				dto.plannedStart = plannedStart.ToIso8601DateString();
			}
			DateTime plannedFinish;
			if(CardHelper.TryParseDate(card, card.DueDate, out plannedFinish))
			{
				dto.plannedFinish = plannedFinish.ToIso8601DateString();
			}
			// Takes the priority's text and lowercases it, so a value whose text is "High" is sent
			// as "high".
			dto.priority = card.Priority.ToString().ToLower();
			dto.size = card.Size;
			dto.blockReason = card.BlockReason;
			// An empty or null list leaves assignedUserIds null, not an empty list.
			if(card.AssignedUserIds != null && card.AssignedUserIds.Any())
			{
				dto.assignedUserIds = card.AssignedUserIds.Select(au => au.ToString()).ToList();
			}
			if(card.Tags != null && card.Tags.Any())
			{
				dto.tags = card.Tags.ToList(',');
			}
			dto.customId = card.ExternalCardID;
			// Only the value of a non-null id is written as text; otherwise customIconId stays
			// null.
			if(card.ClassOfServiceId != null)
			{
				dto.customIconId = card.ClassOfServiceId.Value.ToString();
			}
			// The link object exists only if at least one of name or URL is non-blank; each member
			// check below implies this condition, so externalLink is never null when written.
			if(!string.IsNullOrWhiteSpace(card.ExternalSystemUrl) || !string.IsNullOrWhiteSpace(card.ExternalSystemName))
			{
				dto.externalLink = new ExternalLinkDto();
			}
			// Each member is set under its own field's non-blank check.
			if(!string.IsNullOrWhiteSpace(card.ExternalSystemName))
			{
				dto.externalLink.label = card.ExternalSystemName;
			}
			if(!string.IsNullOrWhiteSpace(card.ExternalSystemUrl))
			{
				dto.externalLink.url = card.ExternalSystemUrl;
			}
			dto.wipOverrideComment = card.UserWipOverrideComment;
			return dto;
		}
	}
}
