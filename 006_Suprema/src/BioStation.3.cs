/*
 * Copies one user's record from a BioStation device into the database: the user header and finger
 * templates are read with BSSDK.BS_GetUserEx, then the user row, fingerprints and cards are
 * written through the SQL helper classes. Which path runs depends on whether the user ID already
 * exists and on the MergeData and OverWrite flags. If the user exists and OverWrite is set, the
 * stored user is deleted and rebuilt from the device. If the user exists and MergeData is set,
 * only the biometric data of the given template type is replaced and the header card is merged in.
 * If the user is new, everything is inserted. The method shares the instance buffers
 * m_TemplateData and userInfo and the GlobalVariabl.IsSuprema1DevicesBusy flag. On success it
 * reports ResultCode 1000, and on a failure it reports a step-specific code.
 */
using System;
using AccessControlCommon;
using AccessControlEnums;
using AccessControlViewModel;
using AccessControlViewModel.SupremaStructures;

using DAL;
using Suprema;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics.Eventing.Reader;
using System.Collections.Generic;



namespace Suprema
{
    public partial class BioStation
    {
        /// <summary>
        /// Get Users All Info ,Fingers,And  finger templates  From Bio station To Server
        /// </summary>
        /// <param name="UserID">User ID</param>
        /// <param name="m_Handle">Device handle</param>
        /// <param name="PartName">Department Name</param>
        /// <param name="MergeData">Merge Data Boolean ( True (merge dta already given ), False to discard)</param>
        /// <param name="OverWrite">Overwrite data if given</param>
        /// <returns></returns>
        public bool GetUsersFingerTemplateAndOtherDetailFromDevice(uint UserID, int m_Handle, string PartName, Boolean MergeData, Boolean OverWrite, UInt32 DeviceID, AccessControlEnums.Enums.UserBioMetricFlag DeviceTemplateType, AccessControlEnums.Enums.CardType CardType, ref UInt16 ResultCode)
        {
            // The body runs under a try, so exceptions from the SDK, marshaling or database calls
            // go to the catch, and the finally block runs on every exit.
            try
            {
                // This flag is raised before any device or database work, and the failure returns
                // and the success path lower it again.
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                //*************** Validate UserID in Database.
                SQLSelectt validation = new SQLSelectt();
                // IsUserIDExists fills this by reference; it is only meaningful when the call
                // itself returns true.
                Boolean UserExist = false;

                // A false return means the lookup failed, which is different from the user being
                // absent, so the method stops with 499 before choosing any branch.
                if (!validation.IsUserIDExists(UserID, ref UserExist))
                {
                    // Code 499 marks a failure of the existence query itself, reported before any
                    // device or database changes are made.
                    ResultCode = 499;
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                // An existing user takes the OverWrite or MergeData route. If neither flag is set,
                // none of the inner branches match, and execution falls through to the success
                // code without touching the device or the database.
                if (UserExist) //Overwrite case
                {
                    // The two modes delete different things (the whole user versus only the
                    // biometric data), so requesting both is rejected with 548.
                    if (MergeData && OverWrite)
                    {
                        ResultCode = 548;
                        return false;//Parameter bad configuration: Merge Data And Overwrite can't be combined
                    }
                    else if (OverWrite)
                    {
                        // Overwrite begins by removing the stored user. The rest of this branch
                        // then reinserts the user from the device, so a failure here stops before
                        // any partial rewrite.
                        SQLDelete Del = new SQLDelete();
                        if (!Del.DeleteUserFromTblUsers(UserID, true))
                        {
                            ResultCode = 45;
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                        // The shared template buffer is zeroed for TEMPLATE_SIZE * 10 bytes, which
                        // is ten templates, or five fingers at two templates each. This stops
                        // bytes from a previous user being read as finger data.
                        Array.Clear(m_TemplateData, 0, TEMPLATE_SIZE * 10);

                        // Unmanaged memory sized to BSUserHdrEx receives the header from the SDK.
                        // It is freed on the retry failure path and right after marshaling.
                        userInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSUserHdrEx)));
                        // A non-zero return from BS_GetUserEx is treated as failure, and the read
                        // is tried once more after a one-second pause.
                        if (BSSDK.BS_GetUserEx(m_Handle, UserID, userInfo, m_TemplateData) != 0)
                        {
                            Thread.Sleep(1000);
                            if (BSSDK.BS_GetUserEx(m_Handle, UserID, userInfo, m_TemplateData) != 0)
                            {
                                // Both attempts failed, so the buffer is released and 199 is
                                // reported. The other branches use 186 and 508 for the same step.
                                ResultCode = 199;
                                Marshal.FreeHGlobal(userInfo);
                                GlobalVariabl.IsSuprema1DevicesBusy = false;
                                return false;
                            }
                        }
                        // The header is copied into a managed struct before the unmanaged block is
                        // freed, so later code reads only the managed copy.
                        BSUserHdrEx UserHeader = (BSUserHdrEx)Marshal.PtrToStructure(userInfo, typeof(BSUserHdrEx));
                        Marshal.FreeHGlobal(userInfo);

                        CommonUserProperties UserDetails = new CommonUserProperties();

                        // The device header is converted into CommonUserProperties, including its
                        // card list. A false result stops with 500 before anything is inserted.
                        if (!this.ValidateBioStationUserHDRToCommon(UserHeader, DeviceTemplateType, CardType, ref UserDetails))
                        {
                            ResultCode = 500;
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                        // A non-empty PartName replaces the department taken from the device. If
                        // PartName is null or empty, the device value stays.
                        if (!String.IsNullOrEmpty(PartName))
                            UserDetails.department = PartName;

                        SQLInsertt sqlLnsert = new SQLInsertt();
                        // CardcustomID is cast to UInt32 before widening to UInt64, so only its
                        // low 32 bits reach the database. The remaining fields come straight from
                        // the converted header.
                        if (!sqlLnsert.InsertIntoTblUsersCommonData(UserDetails.UserID, 0, UserDetails.FP7000card,
                        UserDetails.department, UserDetails.name, UserDetails.adminLevel, (int)UserDetails.securityLevel, (double)UserDetails.accessGroupMask,
                        (int)UserDetails.authMode, (int)UserDetails.bypassCard, (int)UserDetails.disabled, (UInt64)(UInt32)UserDetails.CardcustomID,
                        UserDetails.startDateTime, UserDetails.expireDateTime, UserDetails.password, UserDetails.PasswordFaceST, (int)UserDetails.headerVersion,
                        UserDetails.reserved, (int)UserDetails.authLimitCount, UserDetails.DuressMask, (int)UserDetails.statusMask, (int)UserDetails.timedAntiPassback,
                        UserDetails.CardversionOrVersion, (int)UserDetails.CommandCardFlag_BLN, (int)UserDetails.CardFlag_BLN, UserDetails.OPmode_BLN, UserDetails.Dualmode_BLN,
                        UserDetails.Reserved2, UserDetails.Reserved1, UserDetails.FingerID_Toosun, (int)UserDetails.AccessRelay_Toosun, true))
                        {

                            // Code 81 means the user row could not be inserted. At this point the
                            // old row has already been deleted in this branch.
                            ResultCode = 81;
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }

                       
                        // offset walks m_TemplateData in steps of TEMPLATE_SIZE * 2, one finger at
                        // a time. The finger at i = 2 starts at byte 4 * TEMPLATE_SIZE.
                        Int32 offset = 0;
                        // numOfFinger from the device header sets how many finger slots are read
                        // out of the template buffer.
                        for (int i = 0; i <= UserHeader.numOfFinger - 1; i++)
                        {
                            Byte[] FingerTemplateData;
                            // Each finger takes two consecutive templates, and both are stored
                            // together as one blob.
                            FingerTemplateData = new Byte[TEMPLATE_SIZE * 2];
                            Array.Clear(FingerTemplateData, 0, TEMPLATE_SIZE * 2);
                            Array.Copy(m_TemplateData, offset, FingerTemplateData, 0, TEMPLATE_SIZE * 2);
                            int TemplateSum = 0;

                            byte[] fpt = new byte[TEMPLATE_SIZE];
                            // Only the second template of the pair is copied out for summing.
                            Array.Copy(FingerTemplateData, TEMPLATE_SIZE, fpt, 0, TEMPLATE_SIZE);
                            // TemplateSum is the plain byte sum of the second template. It is
                            // passed to the database along with the header checksum for this
                            // finger.
                            foreach (byte element in fpt)
                            {
                                TemplateSum += element;
                            }

                            SQLInsertt sqlLnsertt = new SQLInsertt();


                            int IsDuressFinger = 0;
                            // duressMask is matched against single-bit values, one bit per finger
                            // index: 1 → finger 0, 2 → 1, 4 → 2, 8 → 3, 16 → 4. For example, with
                            // mask 4 only i = 2 is flagged. Any other value, including the
                            // combined value 3, leaves IsDuressFinger at 0.
                            switch (UserHeader.duressMask)
                            {
                                case 1:
                                    {
                                        if (i == 0)
                                        {
                                            IsDuressFinger = 1;
                                        }
                                        break;
                                    }
                                case 2:
                                    {
                                        if (i == 1)
                                        {
                                            IsDuressFinger = 1;
                                        }
                                        break;
                                    }
                                case 4:
                                    {
                                        if (i == 2)
                                        {
                                            IsDuressFinger = 1;
                                        }
                                        break;
                                    }
                                case 8:
                                    {
                                        if (i == 3)
                                        {
                                            IsDuressFinger = 1;
                                        }
                                        break;
                                    }
                                case 16:
                                    {
                                        if (i == 4)
                                        {
                                            IsDuressFinger = 1;
                                        }
                                        break;
                                    }
                                case 0:
                                    {
                                        IsDuressFinger = 0;
                                        break;
                                    }
                                // Value 3 has its own case but sets nothing, so neither finger is
                                // marked as duress.
                                case 3:
                                    {
                                        break;
                                    }



                            }

                            // Fingers are numbered from 1 in the database (i + 1). checksum[i] and
                            // the header securityLevel go with each template.
                            sqlLnsertt.InsertUserFingersIntoDB(UserID, (i + 1), FingerTemplateData, (int)UserHeader.checksum[i], IsDuressFinger, 0, (int)UserHeader.securityLevel, 0, TemplateSum, DeviceTemplateType, 0, 0);

                            // Advancing by two templates keeps the next copy aligned with the next
                            // finger's pair.
                            offset += (TEMPLATE_SIZE * 2);
                        }




                     

                        // Cards come from the converted header, so this block runs only when the
                        // conversion produced at least one card.
                        if (UserDetails.cards !=null && UserDetails.cards.Count >0)
                        {

                            // Priorities are given in list order, starting at 1.
                            int Periority = 1;
                            foreach (UserBiometricData.Card c in UserDetails.cards)
                            {


                                SQLDelete DeltblUserCards = new SQLDelete();
                                // Each card ID is first deleted with user ID 0, so an existing row
                                // for that card number is removed before the new list is inserted.
                                // A failed delete stops with 546.
                                if (!DeltblUserCards.DeleteFromTblUser_Cards(0, c.CardID))
                                {
                                    ResultCode = 546;
                                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                                    return false;
                                }

                                // The byte cast wraps after 255 cards, so priorities stay distinct
                                // only for the first 255.
                                c.Periority = (byte)Periority;
                                c.IsActive = true;
                                c.RegisterDate = DateTime.Now;
                                Periority++;
                            }

                            SQLInsertt sqlLnsertt = new SQLInsertt();
                            // The whole card list is inserted in one call, under the ID of the
                            // converted user.
                            UserBiometricData objcardDetails = new UserBiometricData() { Cards = UserDetails.cards, UserID = UserDetails.UserID };
                            if (!sqlLnsertt.InsertIntoTBlUser_Cards(objcardDetails))
                            {
                                // Code 542 reports a failed bulk card insert. By this point the
                                // user row and fingers have already been written.
                                ResultCode = 542;
                                GlobalVariabl.IsSuprema1DevicesBusy = false;
                                return false;
                            }
                        }

                    }
                    else if (MergeData)
                    {
                        //Delete FingerData
                        SQLDelete DelFngrData = new SQLDelete();
                        // Merge keeps the user row and removes only the stored biometric data of
                        // the requested template type, which is then rebuilt from the device.
                        if (!DelFngrData.DeleteBioMetricDataOfUser(UserID, (int)DeviceTemplateType))
                        {
                            ResultCode = 501;
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }

                        // Same buffer reset as in the overwrite path, so the fingers read below
                        // come only from this read.
                        Array.Clear(m_TemplateData, 0, TEMPLATE_SIZE * 10);

                        // Same header read as above, again with one retry after a second.
                        userInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSUserHdrEx)));
                        if (BSSDK.BS_GetUserEx(m_Handle, UserID, userInfo, m_TemplateData) != 0)
                        {
                            Thread.Sleep(1000);
                            if (BSSDK.BS_GetUserEx(m_Handle, UserID, userInfo, m_TemplateData) != 0)
                            {
                                // In the merge path, code 186 marks that both device reads failed.
                                ResultCode = 186;
                                Marshal.FreeHGlobal(userInfo);
                                GlobalVariabl.IsSuprema1DevicesBusy = false;
                                return false;
                            }
                        }
                        // Unlike the overwrite path, the header is not converted or reinserted
                        // here. Only fingers and the header card are used.
                        BSUserHdrEx UserHeader = (BSUserHdrEx)Marshal.PtrToStructure(userInfo, typeof(BSUserHdrEx));
                        Marshal.FreeHGlobal(userInfo);


                        // The finger layout and checksum handling match the overwrite loop: each
                        // finger uses TEMPLATE_SIZE * 2 bytes.
                        Int32 offset = 0;
                        for (int i = 0; i <= UserHeader.numOfFinger - 1; i++)
                        {
                            Byte[] FingerTemplateData;
                            FingerTemplateData = new Byte[TEMPLATE_SIZE * 2];
                            Array.Clear(FingerTemplateData, 0, TEMPLATE_SIZE * 2);
                            // Both templates of the pair are copied from the running offset.
                            Array.Copy(m_TemplateData, offset, FingerTemplateData, 0, TEMPLATE_SIZE * 2);
                            int TemplateSum = 0;

                            byte[] fpt = new byte[TEMPLATE_SIZE];
                            // The second template is summed byte by byte, as in the other
                            // branches.
                            Array.Copy(FingerTemplateData, TEMPLATE_SIZE, fpt, 0, TEMPLATE_SIZE);
                            foreach (byte element in fpt)
                            {
                                TemplateSum += element;
                            }

                            SQLInsertt sqlLnsertt = new SQLInsertt();

                            int IsDuressFinger = 0;
                            // Same one-bit-per-finger duress decoding as the overwrite loop.
                            switch (UserHeader.duressMask)
                            {
                                case 1:
                                    {
                                        if (i == 0)
                                        {
                                            IsDuressFinger = 1;
                                        }
                                        break;
                                    }
                                case 2:
                                    {
                                        if (i == 1)
                                        {
                                            IsDuressFinger = 1;
                                        }
                                        break;
                                    }
                                case 4:
                                    {
                                        if (i == 2)
                                        {
                                            IsDuressFinger = 1;
                                        }
                                        break;
                                    }
                                case 8:
                                    {
                                        if (i == 3)
                                        {
                                            IsDuressFinger = 1;
                                        }
                                        break;
                                    }
                                case 16:
                                    {
                                        if (i == 4)
                                        {
                                            IsDuressFinger = 1;
                                        }
                                        break;
                                    }
                                case 0:
                                    {
                                        IsDuressFinger = 0;
                                        break;
                                    }
                                case 3:
                                    {
                                        break;
                                    }



                            }

                            // The template type passed here matches the one whose data was deleted
                            // above, so the rebuilt rows replace exactly what was removed.
                            sqlLnsertt.InsertUserFingersIntoDB(UserID, (i + 1), FingerTemplateData, (int)UserHeader.checksum[i], IsDuressFinger, 0, (int)UserHeader.securityLevel, 0, TemplateSum, DeviceTemplateType, 0, 0);

                            // The offset moves to the next finger's pair.
                            offset += (TEMPLATE_SIZE * 2);
                        }


                        //InsertCardsIntoDB
                        CommonUserProperties comonUserData = new CommonUserProperties() { cards = new List<UserBiometricData.Card>(), UserID = UserID };
                        // Only the single card in the header is considered, and a cardID of 0 is
                        // treated as "no card".
                        if (UserHeader.cardID != 0)
                        {
                            // The card takes its custom ID, bypass flag and brand from the header,
                            // along with the CardType passed in by the caller.
                            UserBiometricData.Card c = new UserBiometricData.Card()
                            {
                                CardID = UserHeader.cardID,
                                IsActive = true,
                                Card_CustomID = (UInt32)UserHeader.customID,
                                CardType = CardType,
                                Brand = Enums.DeviceBrandFlag.Suprema,
                                ByPass = Convert.ToBoolean(UserHeader.bypassCard),
                                RegisterDate = DateTime.Now

                            };
                            comonUserData.cards.Add(c);
                        }

                        // This list holds at most the one header card built above.
                        if (comonUserData.cards != null && comonUserData.cards.Count > 0)
                        {

                            foreach (UserBiometricData.Card c in comonUserData.cards)
                            {

                                UInt64 FoundUserID = 0;
                                SQLSelectt DBCard = new SQLSelectt();
                                // This looks up which user, if any, already holds the card number;
                                // 0 means no owner was found.
                                DBCard.FindUserIDFromCardNO(c.CardID, ref FoundUserID);
                                // If another user holds the card, a delete is issued before
                                // merging. If the card already belongs to this user, it is
                                // skipped. If there is no owner, it goes straight to the merge.
                                if (FoundUserID > 0 && FoundUserID != comonUserData.UserID)
                                {
                                    SQLDelete DeltblUserCards = new SQLDelete();
                                    DeltblUserCards.DeleteFromTblUser_Cards(comonUserData.UserID, c.CardID);
                                }
                                else if (FoundUserID > 0 && FoundUserID == comonUserData.UserID)
                                    continue;

                                // A card that passes the ownership check is marked active before
                                // merging.
                                c.IsActive = true;

                                // Each card is merged in its own request, holding just that card
                                // and the user ID.
                                UserBiometricData objSendingData = new UserBiometricData() { Cards = new List<UserBiometricData.Card>() };
                                objSendingData.Cards.Add(c);

                                objSendingData.UserID = comonUserData.UserID;

                                Enums.ServerResultCode resultCode = default(Enums.ServerResultCode);
                                SQLInsertt sqlLnsert = new SQLInsertt();
                                // On failure, the server result code from the merge is narrowed to
                                // ushort and returned as ResultCode.
                                if (!sqlLnsert.MergeIntoTBlUser_Cards(objSendingData, ref resultCode))
                                {
                                    ResultCode = (ushort)resultCode;
                                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                                    return false;
                                }


                            }




                        }
                    }
                }
                else
                {

                    //*********** Get TemporaryTemplate of the current UserID 
                    Array.Clear(m_TemplateData, 0, TEMPLATE_SIZE * 10);

                    // A new user follows the overwrite flow without the initial delete: read the
                    // header, convert it, insert the user, then the fingers and cards.
                    userInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSUserHdrEx)));
                    // The device read is retried once after a one-second pause.
                    if (BSSDK.BS_GetUserEx(m_Handle, UserID, userInfo, m_TemplateData) != 0)
                    {
                        Thread.Sleep(1000);
                        if (BSSDK.BS_GetUserEx(m_Handle, UserID, userInfo, m_TemplateData) != 0)
                        {
                            // Code 508 marks a failed device read in the new-user path.
                            ResultCode = 508;
                            Marshal.FreeHGlobal(userInfo);
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    // The header is marshaled before the unmanaged block is freed.
                    BSUserHdrEx UserHeader = (BSUserHdrEx)Marshal.PtrToStructure(userInfo, typeof(BSUserHdrEx));
                    Marshal.FreeHGlobal(userInfo);

                    //*********** Validate Bio Station Templates and Convert them Fom Bio to Common for Database.    
                    CommonUserProperties UserDetails = new CommonUserProperties();

                    // If the conversion fails, nothing has been written for this user yet.
                    if (!this.ValidateBioStationUserHDRToCommon(UserHeader, DeviceTemplateType, CardType, ref UserDetails))
                    {
                        ResultCode = 500;
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                    // The department override works the same way as in the overwrite branch.
                    if (!String.IsNullOrEmpty(PartName))
                        UserDetails.department = PartName;

                    //Insert UserData
                    SQLInsertt sqlLnsert = new SQLInsertt();
                    // The same column mapping as the overwrite insert, including the 32-bit
                    // truncation of CardcustomID.
                    if (!sqlLnsert.InsertIntoTblUsersCommonData(UserDetails.UserID, 0, UserDetails.FP7000card, UserDetails.department,
                                                    UserDetails.name, UserDetails.adminLevel, (int)UserDetails.securityLevel, (double)UserDetails.accessGroupMask,
                                                    (int)UserDetails.authMode, (int)UserDetails.bypassCard, (int)UserDetails.disabled, (UInt64)(UInt32)UserDetails.CardcustomID,
                                                    UserDetails.startDateTime, UserDetails.expireDateTime, UserDetails.password, UserDetails.PasswordFaceST, (int)UserDetails.headerVersion,
                                                    UserDetails.reserved, (int)UserDetails.authLimitCount, UserDetails.DuressMask, (int)UserDetails.statusMask, (int)UserDetails.timedAntiPassback,
                                                    UserDetails.CardversionOrVersion, (int)UserDetails.CommandCardFlag_BLN, (int)UserDetails.CardFlag_BLN, UserDetails.OPmode_BLN, UserDetails.Dualmode_BLN,
                                                    UserDetails.Reserved2, UserDetails.Reserved1, UserDetails.FingerID_Toosun, (int)UserDetails.AccessRelay_Toosun, true))
                    {

                        // Code 81 here means the user row insert failed on a fresh insert.
                        ResultCode = 81;
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }

                    ////************** Insert users Fingers
                    Int32 offset = 0;
                    // Reads one finger's template pair per pass.
                    for (int i = 0; i <= UserHeader.numOfFinger - 1; i++)
                    {
                        Byte[] FingerTemplateData;
                        FingerTemplateData = new Byte[TEMPLATE_SIZE * 2];
                        Array.Clear(FingerTemplateData, 0, TEMPLATE_SIZE * 2);
                        // Takes the finger's two templates from the shared buffer at the current
                        // offset.
                        Array.Copy(m_TemplateData, offset, FingerTemplateData, 0, TEMPLATE_SIZE * 2);
                        int TemplateSum = 0;

                        byte[] fpt = new byte[TEMPLATE_SIZE];
                        // Sums the second template for the TemplateSum value.
                        Array.Copy(FingerTemplateData, TEMPLATE_SIZE, fpt, 0, TEMPLATE_SIZE);
                        foreach (byte element in fpt)
                        {
                            TemplateSum += element;
                        }

                        SQLInsertt sqlLnsertt = new SQLInsertt();


                        int IsDuressFinger = 0;
                        // Flags a finger as duress only when duressMask is the single bit for its
                        // index.
                        switch (UserHeader.duressMask)
                        {
                            case 1:
                                {
                                    if (i == 0)
                                    {
                                        IsDuressFinger = 1;
                                    }
                                    break;
                                }
                            case 2:
                                {
                                    if (i == 1)
                                    {
                                        IsDuressFinger = 1;
                                    }
                                    break;
                                }
                            case 4:
                                {
                                    if (i == 2)
                                    {
                                        IsDuressFinger = 1;
                                    }
                                    break;
                                }
                            case 8:
                                {
                                    if (i == 3)
                                    {
                                        IsDuressFinger = 1;
                                    }
                                    break;
                                }
                            case 16:
                                {
                                    if (i == 4)
                                    {
                                        IsDuressFinger = 1;
                                    }
                                    break;
                                }
                            case 0:
                                {
                                    IsDuressFinger = 0;
                                    break;
                                }
                            // As in the other branches, value 3 marks no finger.
                            case 3:
                                {
                                    break;
                                }



                        }

                        // Each finger row is written with the caller's template type.
                        sqlLnsertt.InsertUserFingersIntoDB(UserID, (i + 1), FingerTemplateData, (int)UserHeader.checksum[i], IsDuressFinger, 0, (int)UserHeader.securityLevel, 0, TemplateSum, DeviceTemplateType, 0, 0);

                        // Steps to the next finger's pair.
                        offset += (TEMPLATE_SIZE * 2);
                    }



                    //************* Insert Cards into Database
                    if (UserDetails.cards !=null && UserDetails.cards.Count > 0)
                    {

                        int Periority = 1;
                        foreach (UserBiometricData.Card c in UserDetails.cards)
                        {


                            SQLDelete DeltblUserCards = new SQLDelete();
                            // As in the overwrite branch, user ID 0 is passed with the card ID.
                            if (!DeltblUserCards.DeleteFromTblUser_Cards(0, c.CardID))
                            {
                                // Code 546 reports that clearing an existing card row failed.
                                ResultCode = 546;
                                return false;
                            }

                            c.IsActive = true;
                            // Priority starts at 1 and follows list order.
                            c.Periority = (byte)Periority;
                            Periority++;
                            c.RegisterDate = DateTime.Now;
                        }

                        SQLInsertt sqlLnsertt = new SQLInsertt();
                        // The card list starts empty but is replaced at once by the converted
                        // user's list.
                        UserBiometricData objcardDetails = new UserBiometricData() { Cards = new List<UserBiometricData.Card>() };
                        objcardDetails.Cards = UserDetails.cards;
                        objcardDetails.UserID = UserDetails.UserID;

                        // The bulk insert reports 542 on failure.
                        if (!sqlLnsertt.InsertIntoTBlUser_Cards(objcardDetails))
                        {
                            ResultCode = 542;
                            return false;
                        }
                    }

                }
                // Reached after any branch completes, including an existing user with neither flag
                // set. 1000 is the success code.
                ResultCode = 1000;
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;

            }
            catch (Exception exc)
            {
                // Exceptions are logged to the event log under the BLL layer, and false is
                // returned. ResultCode keeps whatever value it had when the exception was thrown.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BLL, "GetUsersFingerTemplateAndOtherDetailFromDevice", exc, "BioStation", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // Any failure to start the refresh thread is caught and ignored here, so the
                // method's return value stays as set.
                try
                {
                    // A short-lived thread marks the user grid data as invalid after every call,
                    // whether it succeeded or failed.
                    System.Threading.Thread NoOfSupremaLastBlink = new System.Threading.Thread(() =>
                    {
                        System.Threading.Thread.CurrentThread.IsBackground = true;
                        // Clearing this static flag is the thread's only work.
                        SQLSelectt.IsUIuserGridViewValid = false;
                    });
                    NoOfSupremaLastBlink.Start();
                }
                catch (Exception)
                {


                }

            }

        }
    }
}
