/*
 * Parses a serialized list of typed fields into a per-id cache, and lets callers read, enumerate
 * and merge those fields. Each field starts with a 16-bit header that carries its id and flags for
 * an optional rule byte and an optional typed body. UpdateField parses these parts into a slot in
 * a list indexed by id, and a bitmap and an ordered id list record which ids belong to the current
 * set. Initialize resets the set before loading, the ApplyUpdate methods merge without resetting,
 * and ValidateField consumes unkept fields so the stream stays aligned.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using BriroVio.ContentPlatform.ContentGatewayApi.Common.MessageBuilderDefinitions;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.Misc;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class FieldListValidator : IEnumerable<FieldListValidator.Field>
    {
        /// <summary>
        /// One field as callers see it. In the parsing paths here, FieldType is non-null only when
        /// the field carried a body.
        /// </summary>
        public class Field
        {
            public const byte RuleNone = 0;
            /// <summary>
            /// A bit in Rules, set when the field's rule byte says the update must not replace the
            /// last value.
            /// </summary>
            public const byte RuleDoesNotUpdateLastValue = 1;

            public byte Rules;
            public byte FieldStatus;

            public int FieldId;
            public IFieldType FieldType;
            
            public Field(int fieldId)
            {
                this.FieldId = fieldId;
            }

            public Field(int fieldId, IFieldType fieldType, byte fieldStatus, byte rules)
            {
                this.FieldId = fieldId;
                this.FieldType = fieldType;
                this.FieldStatus = fieldStatus;
                this.Rules = rules;
            }

            /// <summary>
            /// Casts the helper's result to T, so it throws the same status exceptions, plus an
            /// InvalidCastException when T does not match the stored object.
            /// </summary>
            public void GetMelvilixFieldType<T>(int type, out T t) where T : IFieldType
            {
                t = (T)GetMelvilixFieldTypeHelper(type);
            }

            /// <summary>
            /// Returns FieldType only when the field is Defined and its type code matches the
            /// requested one. Every other status throws its own StatusCode, so callers can tell an
            /// undefined field from an overwritten one.
            /// </summary>
            internal IFieldType GetMelvilixFieldTypeHelper(int type)
            {
                switch (FieldStatus)
                {
                    case FieldStatuses.Defined:
                        if (type != (int)FieldType.Type)
                        {
                            throw new MiddlewareException(StatusCode.MelvilixFieldTypeMismatch);
                        }
                        else
                        {
                            return FieldType;
                        }
                    case FieldStatuses.Initialized:
                        throw new MiddlewareException(StatusCode.FieldNotDefined);
                    case FieldStatuses.WritesApplied:
                        throw new MiddlewareException(StatusCode.MelvilixFieldTypeIsValid);
                    case FieldStatuses.Overwritten:
                        throw new MiddlewareException(StatusCode.MelvilixFieldTypeHasBeenOverwritten);
                    default:
                        throw new MiddlewareException(StatusCode.UnexpectedFieldStatus);
                }
            }

            /// <summary>
            /// The non-throwing form of the check made in GetMelvilixFieldTypeHelper.
            /// </summary>
            public bool CanConvertToType(int type)
            {
                return ((FieldStatus == FieldStatuses.Defined) && (type == (int)FieldType.Type));
            }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                
                stringBuilder.Append(string.Format("fieldId={0}, ", FieldId));

                stringBuilder.Append(string.Format("fieldStatus={0}, ", 
                    FieldStatuses.FieldStatusToString(FieldStatus)));
                
                stringBuilder.Append(string.Format("rules={0}, ", 
                    ((Rules & RuleDoesNotUpdateLastValue) != 0 ? "RuleDoesNotUpdateLastValue" : "RuleNone")));

                stringBuilder.Append(string.Format("fieldType={0} [{1}] ", 
                    FieldType.Type, FieldType.ToString()));

                return stringBuilder.ToString();
            }

            /// <summary>
            /// True unless the RuleDoesNotUpdateLastValue bit is set.
            /// </summary>
            public bool DoesUpdateLastValue()
            {
                return (0 == (Rules & RuleDoesNotUpdateLastValue));
            }
        }

        /// <summary>
        /// Per-id cache slot. The field member is what callers see. fieldType is the value object
        /// allocated for this id, and it is kept even when field.FieldType is cleared, so a later
        /// body with the same type code refills it in place.
        /// </summary>
        protected class CachedField
        {
            internal Field field;
            internal IFieldType fieldType;

            internal CachedField(int fieldId)
            {
                field = new Field(fieldId);
            }
        }

        public FieldListValidator()
        {
            messageValidator = new MessageValidator();
            fieldIdList = new List<int>(1024);
            cachedFieldList = new List<CachedField>(1024);
            fieldIdPresentBitmap = new BitSet();
            fieldIterator = new FieldIterator(this);

            // Counts constructions across all instances; Interlocked keeps the increment atomic
            // when validators are built on several threads.
            Interlocked.Increment(ref ConstructorCounter);
        }

        public FieldListValidator(FieldData fieldData) : this()
        {
            Initialize(fieldData);
        }

        /// <summary>
        /// Loads a message from scratch. Each pass reads a 16-bit header, splits it into an id and
        /// the rules-present and defined flags, and parses the rest of that field into the id's
        /// slot; the loop runs until the validator reaches the end of the buffer.
        /// </summary>
        public void Initialize(FieldData fieldData)
        {
            // Reset clears only the present set, so slots from earlier messages stay allocated for
            // reuse but are hidden from GetField and from enumeration.
            Reset();
            messageValidator.Initialize(fieldData.Buffer.Buffer, fieldData.Buffer.DataLength, fieldData.MessageVersion);

            while (!messageValidator.IsEndOfMessage())
            {
                int fieldHeader = messageValidator.ValidateUnsignedBinaryIntegralShort();
                int fieldId = FieldHeaderDefinitions.GetFieldId(fieldHeader);

                // shouldSkipFields is false here, so fields whose rules say not to update the last
                // value are still parsed and cached, with that rule bit set.
                UpdateField(FieldHeaderDefinitions.IsFieldRulesPresent(fieldHeader),
                    FieldHeaderDefinitions.IsFieldDefined(fieldHeader), false,
                    GetCachedField(fieldId));
                
                // Update pertinent data members
                if (!fieldIdPresentBitmap.Get(fieldId))
                {
                    // The bitmap prevents duplicates: an id seen twice is parsed into the same
                    // slot, the later occurrence wins, and the id stays listed once, at its first
                    // position.
                    fieldIdPresentBitmap.Set(fieldId);
                    fieldIdList.Add(fieldId);
                }
            }
            // Set only after the whole buffer has parsed; if the parse throws, the flag stays
            // false and GetField returns null.
            isInitialized = true;
        }

        /// <summary>
        /// Works like Initialize, but only ids set in updateOnlyFieldIds are cached and listed; the
        /// other fields are still checked and stepped over.
        /// </summary>
        public void Initialize(FieldData fieldData, BitSet updateOnlyFieldIds)
        {
            Reset();
            messageValidator.Initialize(fieldData.Buffer.Buffer, fieldData.Buffer.DataLength, fieldData.MessageVersion);

            while (!messageValidator.IsEndOfMessage())
            {
                int fieldHeader = messageValidator.ValidateUnsignedBinaryIntegralShort();
                int fieldId = FieldHeaderDefinitions.GetFieldId(fieldHeader);

                if (updateOnlyFieldIds.Get(fieldId))
                {
                    UpdateField(FieldHeaderDefinitions.IsFieldRulesPresent(fieldHeader),
                        FieldHeaderDefinitions.IsFieldDefined(fieldHeader), false,
                        GetCachedField(fieldId));

                    // Update only the fields we are told to update/cache
                    if (!fieldIdPresentBitmap.Get(fieldId))
                    {
                        fieldIdPresentBitmap.Set(fieldId);
                        fieldIdList.Add(fieldId);
                    }
                }
                else
                {
                    // Skipping must still consume the rule byte and the body; otherwise the next
                    // header would be read from the middle of this field.
                    ValidateField(messageValidator, FieldHeaderDefinitions.IsFieldRulesPresent(fieldHeader),
                        FieldHeaderDefinitions.IsFieldDefined(fieldHeader));
                }
            }
            isInitialized = true;
        }

        /// <summary>
        /// Merges another validator's fields into this one, but only for ids already present here.
        /// Other ids are ignored, and neither the bitmap nor the id list changes.
        /// </summary>
        public void ApplyUpdateToExistingFieldsOnly(FieldListValidator fieldListValidator)
        {
            int fieldId;
            CachedField context;
            foreach (Field field in fieldListValidator)
            {
                fieldId = field.FieldId;
                if (fieldIdPresentBitmap.Get(fieldId))  // Check if field is cached
                {
                    context = fieldListValidator.cachedFieldList[fieldId];            // Read previous fields
                    UpdateField(context, GetCachedField(fieldId));

                    // NOTE: We don't update fieldIdPresentBitmap and fieldIdList since this method if for
                    // field updates only, not inserts
                }
            }
            isInitialized = true;
        }

        /// <summary>
        /// Parses an update message in place, without Reset, and applies it only to ids that are
        /// already present. Other fields are validated and stepped over, so no new ids are added.
        /// </summary>
        public void ApplyUpdateToExistingFieldsOnly(FieldData fieldData)
        {
            messageValidator.Initialize(fieldData.Buffer.Buffer, 
                fieldData.Buffer.DataLength, 
                fieldData.MessageVersion);

            while (!messageValidator.IsEndOfMessage())
            {
                int fieldHeader = messageValidator.ValidateUnsignedBinaryIntegralShort();
                int fieldId = FieldHeaderDefinitions.GetFieldId(fieldHeader);

                if (fieldIdPresentBitmap.Get(fieldId))  // Check if field is cached; Only cached fields may be updated
                {
                    // With shouldSkipFields true, a no-update field has its body consumed and is
                    // reported by the MelvilixFieldTypeHasBeenOverwritten exception instead of
                    // being cached.
                    try
                    {
                        UpdateField(FieldHeaderDefinitions.IsFieldRulesPresent(fieldHeader),
                            FieldHeaderDefinitions.IsFieldDefined(fieldHeader), true, GetCachedField(fieldId));
                    }
                    catch (MiddlewareException e)
                    {
                        // This status means the field was skipped and the stream is still aligned,
                        // so the loop moves on and the cached value stays as it was; any other
                        // status ends the parse.
                        if (StatusCode.MelvilixFieldTypeHasBeenOverwritten == e.StatusCode)
                        {
                            continue;
                        }
                        throw e;
                    }

                    // NOTE: We don't update fieldIdPresentBitmap and fieldIdList since this method if for
                    // field updates only, not inserts
                }
                else
                {
                    ValidateField(messageValidator, FieldHeaderDefinitions.IsFieldRulesPresent(fieldHeader),
                        FieldHeaderDefinitions.IsFieldDefined(fieldHeader));
                }
            }
            isInitialized = true;
        }

        /// <summary>
        /// Merges another validator into this one and appends ids that are not yet present, in the
        /// source's enumeration order.
        /// </summary>
        public void ApplyUpdate(FieldListValidator fieldListValidator)
        {
            int fieldId;
            CachedField context;
            foreach (Field field in fieldListValidator)
            {
                fieldId = field.FieldId;
                context = fieldListValidator.cachedFieldList[fieldId];            // Read previous fields
                // A source field that carries RuleDoesNotUpdateLastValue leaves the target slot
                // unchanged. Its id is still marked present below, so a new id can appear with a
                // freshly created slot.
                UpdateField(context, GetCachedField(fieldId));

                if (!fieldIdPresentBitmap.Get(fieldId))
                {
                    fieldIdPresentBitmap.Set(fieldId);
                    fieldIdList.Add(fieldId);
                }
            }
            isInitialized = true;
        }

        /// <summary>
        /// Parses an update message on top of the current state, without Reset. Unlike
        /// ApplyUpdateToExistingFieldsOnly, it adds ids that are not yet present.
        /// </summary>
        public void ApplyUpdate(FieldData fieldData)
        {
            messageValidator.Initialize(fieldData.Buffer.Buffer, 
                fieldData.Buffer.DataLength, 
                fieldData.MessageVersion);

            while (!messageValidator.IsEndOfMessage())
            {
                int fieldHeader = messageValidator.ValidateUnsignedBinaryIntegralShort();
                int fieldId = FieldHeaderDefinitions.GetFieldId(fieldHeader);

                try
                {
                    UpdateField(FieldHeaderDefinitions.IsFieldRulesPresent(fieldHeader),
                                FieldHeaderDefinitions.IsFieldDefined(fieldHeader),
                                true /* shouldSkipFields: It is OK to skip fields here since we
                                        reached this function only when a field overwrite
                                        was detected.  In this case, we only care about fields
                                        in the update whose state have changed. */,
                                GetCachedField(fieldId));
                }
                catch (MiddlewareException e)
                {
                    // A skipped no-update field bypasses the presence step, so an id seen only in
                    // such fields is not added.
                    if (StatusCode.MelvilixFieldTypeHasBeenOverwritten == e.StatusCode)
                    {
                        continue;
                    }
                    throw e;
                }
       
                if (!fieldIdPresentBitmap.Get(fieldId))
                {
                    fieldIdPresentBitmap.Set(fieldId);
                    fieldIdList.Add(fieldId);
                }
            }
            isInitialized = true;
        }

        /// <summary>
        /// Copies one slot into another for the validator merges: status and rules come from the
        /// source, and the target's value is either cleared or brought to the source's contents.
        /// </summary>
        private void UpdateField(CachedField sourceCachedField, CachedField targetCachedField)
        {
            // Leave fields alone that do not update last value
            if ((sourceCachedField.field.Rules & Field.RuleDoesNotUpdateLastValue) != 0)
            {
                return;
            }

            targetCachedField.field.FieldStatus = sourceCachedField.field.FieldStatus;
            targetCachedField.field.Rules = sourceCachedField.field.Rules;

            // A source without a value clears only field.FieldType, and the target keeps its
            // fieldType object for later reuse.
            if (null == sourceCachedField.field.FieldType)
            {
                targetCachedField.field.FieldType = null;
            }
            else
            {
                // Clone is used when the target has no object or holds a different type code, for
                // example an UnsignedLongLong slot receiving an AsciiLong value. With the same
                // type code, Assign updates the existing object.
                if ((null == targetCachedField.fieldType) || 
                    (targetCachedField.fieldType.Type != sourceCachedField.fieldType.Type))
                {
                    IFieldType fieldData = FieldTypeFactory.Instance.Clone(sourceCachedField.fieldType);
                    targetCachedField.fieldType = fieldData;
                }
                else
                {
                    targetCachedField.fieldType.Assign(sourceCachedField.fieldType);
                }
                // Points at the target's own fieldType object rather than at the source's
                // reference.
                targetCachedField.field.FieldType = targetCachedField.fieldType;
            }
        }

        /// <summary>
        /// Parses the rest of one field from the instance's validator into cachedField, after its
        /// header has been read. The optional rule byte comes first, then, when the field is
        /// defined, a type code byte and the value read by DeserializeLengthAndBody.
        /// </summary>
        private void UpdateField(bool isFieldRulesPresent, bool isFieldDefined, 
            bool shouldSkipFields, CachedField cachedField)
        {
            byte fieldStatus = FieldStatuses.Initialized;
            byte rules = 0;
            IFieldType fieldData = null;

            if (isFieldRulesPresent)
            {
                // The rule byte supplies the status and the update flag, and any status above
                // Overwritten is rejected as unknown.
                short fieldRuleHeader = messageValidator.ValidateUnsignedBinaryIntegralByte();
                fieldStatus = (byte)FieldRuleDefinitions.GetFieldStatus(fieldRuleHeader);

                if (fieldStatus > FieldStatuses.Overwritten)
                {
                    throw new MiddlewareException(StatusCode.UnknownMelvilixFieldTypeStatus);
                }

                if (!FieldRuleDefinitions.ShouldUpdateField(fieldRuleHeader))
                {
                    rules |= Field.RuleDoesNotUpdateLastValue;
                }
            }

            // The type code byte is read with AsciiLong and UnsignedLongLong passed as its bounds.
            if (isFieldDefined)
            {
                // Validate field type
                byte fieldType = messageValidator.ValidateUnsignedBinaryIntegralByte(
                    (byte)FieldTypeEnum.AsciiLong, (byte)FieldTypeEnum.UnsignedLongLong);
                // Reads the value bytes without caching them, then signals the caller with
                // MelvilixFieldTypeHasBeenOverwritten so it skips this field.
                if (shouldSkipFields && ((rules & Field.RuleDoesNotUpdateLastValue) != 0))
                {
                    // Field type is not cached, but its field type bytes must be skipped so to check the
                    // message streams validity outside of this function    
                    int length = 0;
                    int serializedLengthSize = 0;
                    BaseFieldType.ValidateSerializedLengthAndBody((FieldTypeEnum)fieldType,
                        messageValidator,
                        out length,
                        out serializedLengthSize);

                    // Thrown after ValidateSerializedLengthAndBody has consumed the body and
                    // before the slot is touched, so the caller can continue at the next header
                    // while the slot keeps its old contents.
                    throw new MiddlewareException(StatusCode.MelvilixFieldTypeHasBeenOverwritten);
                }

                // The slot's value object is reused when its type code matches; otherwise the
                // factory creates a new one.
                if ((null == cachedField.fieldType) || (cachedField.fieldType.Type != (FieldTypeEnum)fieldType))
                {
                    cachedField.fieldType = FieldTypeFactory.Instance.Create((FieldTypeEnum)fieldType);
                }

                // A body forces Defined, whatever status the rule byte gave; for example, a rule
                // status of Overwritten with a body is stored as Defined.
                fieldStatus = FieldStatuses.Defined;
                fieldData = cachedField.fieldType;
                fieldData.DeserializeLengthAndBody(messageValidator);
            }
            else
            {
                // A field without data cannot stay defined
                if (fieldStatus == FieldStatuses.Defined)
                {
                    // Without a body, Defined falls back to Initialized. With no rule byte either,
                    // the status stays Initialized and FieldType becomes null.
                    fieldStatus = FieldStatuses.Initialized;
                }
            }

            // The rule-status and skip exceptions are raised before this point, so they leave
            // status, rules and value as they were.
            cachedField.field.FieldStatus = fieldStatus;
            cachedField.field.Rules = rules;
            cachedField.field.FieldType = fieldData;
        }

        /// <summary>
        /// Follows the same steps as the private overload, but reads from the validator passed in
        /// rather than the instance's own.
        /// </summary>
        protected void UpdateField(MessageValidator messageValidator, bool isFieldRulesPresent, bool isFieldDefined,
            bool shouldSkipFields, CachedField cachedField)
        {
            byte fieldStatus = FieldStatuses.Initialized;
            byte rules = 0;
            IFieldType fieldData = null;

            if (isFieldRulesPresent)
            {
                short fieldRuleHeader = messageValidator.ValidateUnsignedBinaryIntegralByte();
                fieldStatus = (byte)FieldRuleDefinitions.GetFieldStatus(fieldRuleHeader);

                if (fieldStatus > FieldStatuses.Overwritten)
                {
                    throw new MiddlewareException(StatusCode.UnknownMelvilixFieldTypeStatus);
                }

                if (!FieldRuleDefinitions.ShouldUpdateField(fieldRuleHeader))
                {
                    rules |= Field.RuleDoesNotUpdateLastValue;
                }
            }

            if (isFieldDefined)
            {
                // Validate field type
                byte fieldType = messageValidator.ValidateUnsignedBinaryIntegralByte(
                    (byte)FieldTypeEnum.AsciiLong, (byte)FieldTypeEnum.UnsignedLongLong);
                if (shouldSkipFields && ((rules & Field.RuleDoesNotUpdateLastValue) != 0))
                {
                    // Field type is not cached, but its field type bytes must be skipped so to check the
                    // message streams validity outside of this function    
                    int length = 0;
                    int serializedLengthSize = 0;
                    BaseFieldType.ValidateSerializedLengthAndBody((FieldTypeEnum)fieldType,
                        messageValidator,
                        out length,
                        out serializedLengthSize);

                    throw new MiddlewareException(StatusCode.MelvilixFieldTypeHasBeenOverwritten);
                }

                if ((null == cachedField.fieldType) || (cachedField.fieldType.Type != (FieldTypeEnum)fieldType))
                {
                    cachedField.fieldType = FieldTypeFactory.Instance.Create((FieldTypeEnum)fieldType);
                }

                fieldStatus = FieldStatuses.Defined;
                fieldData = cachedField.fieldType;
                fieldData.DeserializeLengthAndBody(messageValidator);
            }
            else
            {
                // A field without data cannot stay defined
                if (fieldStatus == FieldStatuses.Defined)
                {
                    fieldStatus = FieldStatuses.Initialized;
                }
            }

            cachedField.field.FieldStatus = fieldStatus;
            cachedField.field.Rules = rules;
            cachedField.field.FieldType = fieldData;
        }

        /// <summary>
        /// Checks and consumes one field's optional rule byte and body without caching anything,
        /// which leaves the stream at the next header.
        /// </summary>
        protected void ValidateField(MessageValidator messageValidator, bool isFieldRulesPresent, bool isFieldDefined)
        {
            if (isFieldRulesPresent)
            {
                // Validate field rules
                short fieldRuleHeader = messageValidator.ValidateUnsignedBinaryIntegralByte();
                int fieldStatus = FieldRuleDefinitions.GetFieldStatus(fieldRuleHeader);
                if (fieldStatus > FieldStatuses.Overwritten)
                {
                    throw new MiddlewareException(StatusCode.UnknownMelvilixFieldTypeStatus);
                }
            }

            if (isFieldDefined)
            {
                // Validate field data
                int fieldType = messageValidator.ValidateUnsignedBinaryIntegralByte(
                    (byte)FieldTypeEnum.AsciiLong, (byte)FieldTypeEnum.UnsignedLongLong);
                int length = 0;
                int serializedLengthSize = 0;
                // The length outputs are unused here; the call is made to validate the body and to
                // move past it.
                BaseFieldType.ValidateSerializedLengthAndBody((FieldTypeEnum)fieldType,
                    messageValidator,
                    out length,
                    out serializedLengthSize);
            }
        }

        protected void SetFieldIdPresent(int fieldId)
        {
            // Update pertinent data members
            if (!fieldIdPresentBitmap.Get(fieldId))
            {
                fieldIdPresentBitmap.Set(fieldId);
                fieldIdList.Add(fieldId);
            }
        }

        /// <summary>
        /// Returns the slot for fieldId and creates it on first use. The list is indexed directly
        /// by id, so its size follows the largest id seen.
        /// </summary>
        protected CachedField GetCachedField(int fieldId)
        {
            if (fieldId >= cachedFieldList.Count)
            {
                // Adding +1 to the fieldId so to avoid resizing collection again
                cachedFieldList.Capacity = fieldId + 1;
                // Pads with nulls through index fieldId + 1; for example, fieldId 5 on an empty
                // list leaves Count at 7, with every slot null.
                while (cachedFieldList.Count <= (fieldId + 1))
                {
                    // Add dummy object
                    cachedFieldList.Add(null);
                }
            }

            CachedField cachedField = cachedFieldList[fieldId];
            
            // A null entry is padding or an unused id; the new slot is stored so that later calls
            // return the same object.
            if (null == cachedField)
            {
                // Create the initial cached field
                cachedField = new CachedField(fieldId);

                // Update the cached field collection
                cachedFieldList[fieldId] = cachedField;
            }

            return cachedField;
        }

        /// <summary>
        /// Clears the present set and the initialized flag but keeps cachedFieldList, so slot
        /// objects survive across messages.
        /// </summary>
        public void Reset()
        {
            isInitialized = false;
            fieldIdList.Clear();
            fieldIdPresentBitmap.Clear();
        }

        public int GetNumberOfFields()
        {
            return (fieldIdList.Count);
        }

        /// <summary>
        /// Returns null when the validator is not initialized or the id is absent, so a slot left
        /// over from an earlier message is never returned.
        /// </summary>
        public Field GetField(int fieldId)
        {
            if (!Initialized) return null;
            if (!IsFieldPresent(fieldId)) return null;
            return cachedFieldList[fieldId].field;
        }

        public bool IsFieldPresent(int fieldId)
        {
            return fieldIdPresentBitmap.Get(fieldId);
        }

        public bool Initialized { get { return isInitialized; } }

        /// <summary>
        /// Yields default(T) instead of throwing when the validator is not initialized or the id is
        /// absent. A present field goes through GetMelvilixFieldTypeHelper and throws on a status
        /// or type mismatch.
        /// </summary>
        public void GetMelvilixFieldType<T>(int fieldId, int fieldType, out T t) where T : IFieldType
        {
            if (!Initialized)
            {
                t = default(T);
                return;
            }
            if (!IsFieldPresent(fieldId))
            {
                t = default(T);
                return;
            }
            t = (T) cachedFieldList[fieldId].field.GetMelvilixFieldTypeHelper(fieldType);
        }

        #region IEnumerable<Field> Members

        /// <summary>
        /// Both GetEnumerator forms reset and return the same FieldIterator, so only one
        /// enumeration can run per validator at a time; a nested foreach restarts the outer one's
        /// position.
        /// </summary>
        public IEnumerator<Field> GetEnumerator()
        {
            fieldIterator.Reset();
            return fieldIterator;
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            fieldIterator.Reset();
            return fieldIterator;
        }

        #endregion

        #region FieldIterator Class

        /// <summary>
        /// Walks fieldIdList in insertion order and maps each id to its slot. It reads the live
        /// list, so ids appended during enumeration are also visited.
        /// </summary>
        private class FieldIterator : IEnumerator<Field>
        {
            private int iteratorPos;
            private FieldListValidator fieldListValidator;

            internal FieldIterator(FieldListValidator fieldListValidator)
            {
                this.fieldListValidator = fieldListValidator;
                this.Reset();
            }

            #region IEnumerator<Field> Members

            public Field Current
            {
                get 
                {
                    // The position is -1 before the first MoveNext and equals Count after the end,
                    // and both cases throw.
                    if (iteratorPos == -1 || iteratorPos >= this.fieldListValidator.fieldIdList.Count)
                    {
                        throw new global::System.InvalidOperationException();
                    }

                    return fieldListValidator.cachedFieldList[fieldListValidator.fieldIdList[iteratorPos]].field;
                }
            }

            #endregion

            #region IEnumerator Members

            object IEnumerator.Current
            {
                get 
                {
                    if (iteratorPos == -1 || iteratorPos >= this.fieldListValidator.fieldIdList.Count)
                    {
                        throw new global::System.InvalidOperationException();
                    }

                    return fieldListValidator.cachedFieldList[fieldListValidator.fieldIdList[iteratorPos]].field;
                }
            }

            public bool MoveNext()
            {
                this.iteratorPos++;
                
                if (this.iteratorPos >= this.fieldListValidator.fieldIdList.Count)
                {
                    return false;
                }
                
                return true;
            }

            public void Reset()
            {
                this.iteratorPos = -1;
            }

            #endregion

            #region IDisposable Members

            /// <summary>
            /// Has nothing to release, so the shared iterator stays usable after foreach disposes
            /// it.
            /// </summary>
            public void Dispose()
            {
            }

            #endregion
        }

        #endregion

        #region Members

        /// <summary>
        /// Indexed by field id rather than by position; entries stay null until GetCachedField
        /// fills them.
        /// </summary>
        private List<CachedField> cachedFieldList;
        /// <summary>
        /// The bitmap and the ordered list describe the same present set and are always updated
        /// together: the bitmap answers membership by id, and the list gives iteration order.
        /// </summary>
        private BitSet fieldIdPresentBitmap;
        private List<int> fieldIdList;

        private MessageValidator messageValidator;
        protected bool isInitialized;

        public static int ConstructorCounter;

        private FieldIterator fieldIterator;

        #endregion
    }
}
