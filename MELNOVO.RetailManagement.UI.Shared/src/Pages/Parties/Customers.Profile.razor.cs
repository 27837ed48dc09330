/*
 * Adds a tab switch and a read-only profile grid to the Customers page component.
 * RenderPartyProfileDetails writes a run of MudItem cells into a caller-supplied
 * RenderTreeBuilder, and each cell shows a caption label over a value read from _selectedParty. It
 * opens no enclosing container, so the caller supplies the grid the cells sit in. Most values are
 * read through a cast to CreateParty, while the balance is read from _selectedParty directly. Two
 * cells depend on the data: Available Credit appears only for a customer with a positive credit
 * limit, and Party Balance picks its colour and bracketed label from the party type and the sign
 * of the balance.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
namespace MELNOVO.RetailManagement.UI.Shared.Pages.Parties;

public partial class Customers : BaseComponent, IDisposable
{
	/// <summary>
	/// Only assigns the tab key and calls no StateHasChanged itself, so the change shows up on the
	/// component's next render, such as the one Blazor runs after a UI event handler completes.
	/// </summary>
	private void ShowAgingTab() => _partyDetailsTab = "aging";
	/// <summary>
	/// Writes cells in a fixed order: Name, Type, Mobile, Email, GSTIN, PAN, Address, Credit Limit,
	/// an optional Available Credit, then Party Balance. Every read except Balance casts
	/// _selectedParty to CreateParty, so the field must hold a CreateParty (or a derived type) when
	/// the cells render. A null field makes the member reads throw, and any other type makes the
	/// casts throw InvalidCastException.
	/// </summary>
	private void RenderPartyProfileDetails(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4)
	{
		// Each integer first argument is a Blazor render-tree sequence number, and the diff
		// matches frames by it. Keep each one a fixed literal that is unique in the method and
		// rises in source order. Never compute or reuse one when cells are added or moved.
		__builder4.OpenComponent<global::MudBlazor.MudItem>(337);
		// In MudBlazor's 12-column grid, xs 12 with sm 4 makes a cell fill a whole row on
		// extra-small screens and a third of a row from small screens up, so these cells line up
		// three per row.
		__builder4.AddComponentParameter(338, "xs", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(12));
		__builder4.AddComponentParameter(339, "sm", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(4));
		// ChildContent is a delegate. It runs when the MudItem renders its content, not while this
		// method runs, so the lambdas read _selectedParty at that later moment.
		__builder4.AddAttribute(340, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5) =>
		{
			__builder5.OpenComponent<global::MudBlazor.MudText>(341);
			__builder5.AddComponentParameter(342, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.caption));
			__builder5.AddComponentParameter(343, "Class", "mud-text-secondary");
			__builder5.AddAttribute(344, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
			{
				__builder6.AddContent(345, "Name");
			}
			));
			__builder5.CloseComponent();
			// Literal whitespace kept as markup between the label and the value; it adds text
			// between the two MudText outputs and carries no data.
			__builder5.AddMarkupContent(346, "\r\n                                            ");
			__builder5.OpenComponent<global::MudBlazor.MudText>(347);
			__builder5.AddComponentParameter(348, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.body2));
			__builder5.AddComponentParameter(349, "Class", "font-weight-medium");
			__builder5.AddAttribute(350, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
			{
				// Uses IsNullOrWhiteSpace, so a name of "" or "   " falls back to the formatted
				// mobile. For a party with no name, this cell then shows the same text as the
				// Mobile cell.
				__builder6.AddContent(351, string.IsNullOrWhiteSpace(((CreateParty)_selectedParty).Name) ? Helpers.Helpers.FormatMobileWithCountryCode(((CreateParty)_selectedParty).CountryCode, ((CreateParty)_selectedParty).Mobile) : ((CreateParty)_selectedParty).Name);
			}
			));
			__builder5.CloseComponent();
		}
		));
		__builder4.CloseComponent();
		__builder4.AddMarkupContent(352, "\r\n                                        ");
		__builder4.OpenComponent<global::MudBlazor.MudItem>(353);
		__builder4.AddComponentParameter(354, "xs", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(12));
		__builder4.AddComponentParameter(355, "sm", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(4));
		__builder4.AddAttribute(356, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5) =>
		{
			__builder5.OpenComponent<global::MudBlazor.MudText>(357);
			__builder5.AddComponentParameter(358, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.caption));
			__builder5.AddComponentParameter(359, "Class", "mud-text-secondary");
			__builder5.AddAttribute(360, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
			{
				__builder6.AddContent(361, "Type");
			}
			));
			__builder5.CloseComponent();
			__builder5.AddMarkupContent(362, "\r\n                                            ");
			__builder5.OpenComponent<global::MudBlazor.MudChip<string>>(363);
			__builder5.AddComponentParameter(364, "Size", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<global::MudBlazor.Size>>(global::MudBlazor.Size.Small));
			// The chip is Warning for TypeEnum.Customer and Secondary for every other type value,
			// including Supplier. The parameter takes a nullable Color, hence the Nullable type
			// check.
			__builder5.AddComponentParameter(365, "Color", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<global::MudBlazor.Color>>(((CreateParty)_selectedParty).Type == global::MELNOVO.RetailManagement.Domain.Party.TypeEnum.Customer ? global::MudBlazor.Color.Warning : global::MudBlazor.Color.Secondary));
			__builder5.AddComponentParameter(366, "Style", "font-size: 0.75rem; height: 22px;");
			__builder5.AddAttribute(367, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
			{
				// Shows the enum member name from ToString, so a Customer party shows "Customer".
				// Renaming an enum member changes the visible text.
				__builder6.AddContent(368, ((CreateParty)_selectedParty).Type.ToString());
			}
			));
			__builder5.CloseComponent();
		}
		));
		__builder4.CloseComponent();
		__builder4.AddMarkupContent(369, "\r\n                                        ");
		__builder4.OpenComponent<global::MudBlazor.MudItem>(370);
		__builder4.AddComponentParameter(371, "xs", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(12));
		__builder4.AddComponentParameter(372, "sm", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(4));
		__builder4.AddAttribute(373, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5) =>
		{
			__builder5.OpenComponent<global::MudBlazor.MudText>(374);
			__builder5.AddComponentParameter(375, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.caption));
			__builder5.AddComponentParameter(376, "Class", "mud-text-secondary");
			__builder5.AddAttribute(377, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
			{
				__builder6.AddContent(378, "Mobile");
			}
			));
			__builder5.CloseComponent();
			__builder5.AddMarkupContent(379, "\r\n                                            ");
			__builder5.OpenComponent<global::MudBlazor.MudText>(380);
			__builder5.AddComponentParameter(381, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.body2));
			__builder5.AddAttribute(382, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
			{
				// Unlike Email, GSTIN, PAN and Address below, this cell has no "-" fallback;
				// whatever the formatter returns for empty parts is shown as is.
				__builder6.AddContent(383, Helpers.Helpers.FormatMobileWithCountryCode(((CreateParty)_selectedParty).CountryCode, ((CreateParty)_selectedParty).Mobile));
			}
			));
			__builder5.CloseComponent();
		}
		));
		__builder4.CloseComponent();
		__builder4.AddMarkupContent(384, "\r\n                                        ");
		__builder4.OpenComponent<global::MudBlazor.MudItem>(385);
		__builder4.AddComponentParameter(386, "xs", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(12));
		__builder4.AddComponentParameter(387, "sm", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(4));
		__builder4.AddAttribute(388, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5) =>
		{
			__builder5.OpenComponent<global::MudBlazor.MudText>(389);
			__builder5.AddComponentParameter(390, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.caption));
			__builder5.AddComponentParameter(391, "Class", "mud-text-secondary");
			__builder5.AddAttribute(392, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
			{
				__builder6.AddContent(393, "Email");
			}
			));
			__builder5.CloseComponent();
			__builder5.AddMarkupContent(394, "\r\n                                            ");
			__builder5.OpenComponent<global::MudBlazor.MudText>(395);
			__builder5.AddComponentParameter(396, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.body2));
			__builder5.AddAttribute(397, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
			{
				// IsNullOrEmpty turns null or "" into "-". A whitespace-only email does not match,
				// so it is rendered unchanged and looks blank.
				__builder6.AddContent(398, string.IsNullOrEmpty(((CreateParty)_selectedParty).Email) ? "-" : ((CreateParty)_selectedParty).Email);
			}
			));
			__builder5.CloseComponent();
		}
		));
		__builder4.CloseComponent();
		__builder4.AddMarkupContent(399, "\r\n                                        ");
		__builder4.OpenComponent<global::MudBlazor.MudItem>(400);
		__builder4.AddComponentParameter(401, "xs", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(12));
		__builder4.AddComponentParameter(402, "sm", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(4));
		__builder4.AddAttribute(403, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5) =>
		{
			__builder5.OpenComponent<global::MudBlazor.MudText>(404);
			__builder5.AddComponentParameter(405, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.caption));
			__builder5.AddComponentParameter(406, "Class", "mud-text-secondary");
			__builder5.AddAttribute(407, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
			{
				__builder6.AddContent(408, "GSTIN");
			}
			));
			__builder5.CloseComponent();
			__builder5.AddMarkupContent(409, "\r\n                                            ");
			__builder5.OpenComponent<global::MudBlazor.MudText>(410);
			__builder5.AddComponentParameter(411, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.body2));
			__builder5.AddAttribute(412, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
			{
				// Same rule as Email: null or empty shows "-", and any other string, whitespace
				// included, is shown verbatim.
				__builder6.AddContent(413, string.IsNullOrEmpty(((CreateParty)_selectedParty).GSTIN) ? "-" : ((CreateParty)_selectedParty).GSTIN);
			}
			));
			__builder5.CloseComponent();
		}
		));
		__builder4.CloseComponent();
		__builder4.AddMarkupContent(414, "\r\n                                        ");
		__builder4.OpenComponent<global::MudBlazor.MudItem>(415);
		__builder4.AddComponentParameter(416, "xs", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(12));
		__builder4.AddComponentParameter(417, "sm", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(4));
		__builder4.AddAttribute(418, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5) =>
		{
			__builder5.OpenComponent<global::MudBlazor.MudText>(419);
			__builder5.AddComponentParameter(420, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.caption));
			__builder5.AddComponentParameter(421, "Class", "mud-text-secondary");
			__builder5.AddAttribute(422, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
			{
				__builder6.AddContent(423, "PAN");
			}
			));
			__builder5.CloseComponent();
			__builder5.AddMarkupContent(424, "\r\n                                            ");
			__builder5.OpenComponent<global::MudBlazor.MudText>(425);
			__builder5.AddComponentParameter(426, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.body2));
			__builder5.AddAttribute(427, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
			{
				// Same rule again for PAN, so all four optional text cells show "-" on null or "",
				// never on whitespace-only text.
				__builder6.AddContent(428, string.IsNullOrEmpty(((CreateParty)_selectedParty).PAN) ? "-" : ((CreateParty)_selectedParty).PAN);
			}
			));
			__builder5.CloseComponent();
		}
		));
		__builder4.CloseComponent();
		__builder4.AddMarkupContent(429, "\r\n                                        ");
		__builder4.OpenComponent<global::MudBlazor.MudItem>(430);
		// No sm parameter here, so Address takes the full row at every width. On wider screens the
		// rows run Name/Type/Mobile, then Email/GSTIN/PAN, then Address alone, then Credit Limit
		// with the cells after it.
		__builder4.AddComponentParameter(431, "xs", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(12));
		__builder4.AddAttribute(432, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5) =>
		{
			__builder5.OpenComponent<global::MudBlazor.MudText>(433);
			__builder5.AddComponentParameter(434, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.caption));
			__builder5.AddComponentParameter(435, "Class", "mud-text-secondary");
			__builder5.AddAttribute(436, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
			{
				__builder6.AddContent(437, "Address");
			}
			));
			__builder5.CloseComponent();
			__builder5.AddMarkupContent(438, "\r\n                                            ");
			__builder5.OpenComponent<global::MudBlazor.MudText>(439);
			__builder5.AddComponentParameter(440, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.body2));
			__builder5.AddAttribute(441, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
			{
				__builder6.AddContent(442, string.IsNullOrEmpty(((CreateParty)_selectedParty).Address) ? "-" : ((CreateParty)_selectedParty).Address);
			}
			));
			__builder5.CloseComponent();
		}
		));
		__builder4.CloseComponent();
		__builder4.AddMarkupContent(443, "\r\n                                        ");
		__builder4.OpenComponent<global::MudBlazor.MudItem>(444);
		__builder4.AddComponentParameter(445, "xs", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(12));
		__builder4.AddComponentParameter(446, "sm", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(4));
		__builder4.AddAttribute(447, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5) =>
		{
			__builder5.OpenComponent<global::MudBlazor.MudText>(448);
			__builder5.AddComponentParameter(449, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.caption));
			__builder5.AddComponentParameter(450, "Class", "mud-text-secondary");
			__builder5.AddAttribute(451, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
			{
				__builder6.AddContent(452, "Credit Limit");
			}
			));
			__builder5.CloseComponent();
			__builder5.AddMarkupContent(453, "\r\n                                            ");
			__builder5.OpenComponent<global::MudBlazor.MudText>(454);
			__builder5.AddComponentParameter(455, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.body2));
			__builder5.AddAttribute(456, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
			{
				// Credit Limit is shown for every party type and every value, zero included, while
				// Available Credit below is conditional.
				__builder6.AddContent(457, FormatAmount(((CreateParty)_selectedParty).CreditLimit));
			}
			));
			__builder5.CloseComponent();
		}
		));
		__builder4.CloseComponent();
		// Both conditions must hold. A supplier, or a customer whose CreditLimit is 0 or negative,
		// gets no Available Credit cell, and Party Balance moves up next to Credit Limit. The
		// block has its own sequence numbers, 458 to 473, so the diff can insert or drop it
		// without disturbing the Party Balance frames from 474 on.
		if (((CreateParty)_selectedParty).Type == global::MELNOVO.RetailManagement.Domain.Party.TypeEnum.Customer && ((CreateParty)_selectedParty).CreditLimit > decimal.Zero)
		{
			__builder4.OpenComponent<global::MudBlazor.MudItem>(458);
			__builder4.AddComponentParameter(459, "xs", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(12));
			__builder4.AddComponentParameter(460, "sm", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(4));
			__builder4.AddAttribute(461, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5) =>
			{
				__builder5.OpenComponent<global::MudBlazor.MudText>(462);
				__builder5.AddComponentParameter(463, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.caption));
				__builder5.AddComponentParameter(464, "Class", "mud-text-secondary");
				__builder5.AddAttribute(465, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
				{
					__builder6.AddContent(466, "Available Credit");
				}
				));
				__builder5.CloseComponent();
				__builder5.AddMarkupContent(467, "\r\n                                                ");
				__builder5.OpenComponent<global::MudBlazor.MudText>(468);
				__builder5.AddComponentParameter(469, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.body2));
				__builder5.AddComponentParameter(470, "Class", "font-weight-medium");
				// Success only when AvailableCreditLimit is above zero; a value of 0 or below
				// turns Warning. For example, a limit of 10000 with 10000 used gives 0, which
				// shows Warning. This parameter takes a non-nullable Color, unlike the chip's.
				__builder5.AddComponentParameter(471, "Color", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(((CreateParty)_selectedParty).AvailableCreditLimit > decimal.Zero ? global::MudBlazor.Color.Success : global::MudBlazor.Color.Warning));
				__builder5.AddAttribute(472, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
				{
					// Shows the signed value as it stands, with no decimal.Abs, so a negative
					// available credit keeps its minus sign as FormatAmount renders it.
					__builder6.AddContent(473, FormatAmount(((CreateParty)_selectedParty).AvailableCreditLimit));
				}
				));
				__builder5.CloseComponent();
			}
			));
			__builder4.CloseComponent();
		}
		__builder4.OpenComponent<global::MudBlazor.MudItem>(474);
		__builder4.AddComponentParameter(475, "xs", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(12));
		__builder4.AddComponentParameter(476, "sm", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(4));
		__builder4.AddAttribute(477, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5) =>
		{
			// These locals are computed inside the cell's content delegate, so they are worked out
			// again each time that content renders. The inner delegate captures them. Only
			// TypeEnum.Supplier counts as a vendor, and every other type takes the customer branch
			// below.
			bool _isVendor = ((CreateParty)_selectedParty).Type == global::MELNOVO.RetailManagement.Domain.Party.TypeEnum.Supplier;
			// Zero gives Default. For a supplier, a positive balance gives Error and a negative
			// one Success. For any other type the colours are reversed: positive gives Success and
			// negative Error. For example, a customer at -1500 is Error, and a supplier at 2000 is
			// Error.
			Color profileBalColor = _selectedParty.Balance == decimal.Zero ? Color.Default : (_isVendor ? (_selectedParty.Balance > decimal.Zero ? Color.Error : Color.Success) : (_selectedParty.Balance > decimal.Zero ? Color.Success : Color.Error));
			// Positive gives "To Pay" for a supplier and "Advance Credit" for others. Negative
			// gives "Advance Paid" for a supplier and "Outstanding Due" for others. Zero gives
			// null, which the check below uses to leave the label out.
			string profileBalLabel = _selectedParty.Balance > decimal.Zero ? (_isVendor ? "To Pay" : "Advance Credit") : (_selectedParty.Balance < decimal.Zero ? (_isVendor ? "Advance Paid" : "Outstanding Due") : null);
			__builder5.OpenComponent<global::MudBlazor.MudText>(478);
			__builder5.AddComponentParameter(479, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.caption));
			__builder5.AddComponentParameter(480, "Class", "mud-text-secondary");
			__builder5.AddAttribute(481, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
			{
				__builder6.AddContent(482, "Party Balance");
			}
			));
			__builder5.CloseComponent();
			__builder5.AddMarkupContent(483, "\r\n                                            ");
			__builder5.OpenComponent<global::MudBlazor.MudText>(484);
			__builder5.AddComponentParameter(485, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.body2));
			__builder5.AddComponentParameter(486, "Class", "font-weight-medium");
			__builder5.AddComponentParameter(487, "Color", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(profileBalColor));
			__builder5.AddAttribute(488, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder6) =>
			{
				// The amount is shown without its sign, so colour and label alone carry the
				// direction. A customer at -1500 shows FormatAmount(1500) in Error with
				// "(Outstanding Due)".
				__builder6.AddContent(489, FormatAmount(decimal.Abs(_selectedParty.Balance)));
				// Skipped only for a zero balance, which then shows just the amount in the Default
				// colour, with no bracketed caption.
				if (profileBalLabel != null)
				{
					__builder6.OpenComponent<global::MudBlazor.MudText>(490);
					__builder6.AddComponentParameter(491, "Typo", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.caption));
					__builder6.AddComponentParameter(492, "Class", "mud-text-secondary");
					__builder6.AddAttribute(493, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder7) =>
					{
						// Three content frames that together render the label in brackets, such as
						// "(To Pay)", as a secondary caption after the amount.
						__builder7.AddContent(494, "(");
						__builder7.AddContent(495, profileBalLabel);
						__builder7.AddContent(496, ")");
					}
					));
					__builder6.CloseComponent();
				}
			}
			));
			__builder5.CloseComponent();
		}
		));
		__builder4.CloseComponent();
	}
}
