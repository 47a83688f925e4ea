-- SQL Server stand-in: the host tables of the PLM database that LanguageTool reads, in the schema
-- innovator, with a few rows. Language columns are the property name plus the language suffix.
DROP SCHEMA IF EXISTS innovator CASCADE;
CREATE SCHEMA innovator;

CREATE TABLE innovator.language (code varchar(32) PRIMARY KEY, suffix varchar(32) NOT NULL);
INSERT INTO innovator.language VALUES ('en', ''), ('de', '_de'), ('fr', '_fr');

CREATE TABLE innovator.itemtype (
  id varchar(32) PRIMARY KEY, config_id varchar(32), keyed_name varchar(128), name varchar(128),
  instance_data varchar(128), is_relationship char(1), is_current char(1),
  label varchar(512), label_de varchar(512), label_fr varchar(512));
INSERT INTO innovator.itemtype VALUES
  ('IT_ITEMTYPE', 'IT_ITEMTYPE', 'ItemType', 'ItemType', 'ITEMTYPE', '0', '1', 'ItemType', 'Elementtyp', 'Type d''élément'),
  ('IT_PROPERTY', 'IT_PROPERTY', 'Property', 'Property', 'PROPERTY', '1', '1', 'Property', 'Eigenschaft', 'Propriété'),
  ('IT_LIST', 'IT_LIST', 'List', 'List', 'LIST', '0', '1', 'List', 'Liste', 'Liste'),
  ('IT_VALUE', 'IT_VALUE', 'Value', 'Value', 'VALUE', '1', '1', 'Value', 'Wert', 'Valeur'),
  ('IT_FILTER_VALUE', 'IT_FILTER_VALUE', 'Filter Value', 'Filter Value', 'FILTER_VALUE', '1', '1', 'Filter Value', 'Filterwert', NULL),
  ('IT_FORM', 'IT_FORM', 'Form', 'Form', 'FORM', '0', '1', 'Form', 'Formular', 'Formulaire'),
  ('IT_FIELD', 'IT_FIELD', 'Field', 'Field', 'FIELD', '1', '1', 'Field', 'Feld', 'Champ'),
  ('IT_PART', 'IT_PART', 'Part', 'Part', 'PART', '0', '1', 'Part', 'Teil', 'Pièce'),
  ('IT_DOCUMENT', 'IT_DOCUMENT', 'Document', 'Document', 'DOCUMENT', '0', '1', 'Document', NULL, NULL);

CREATE TABLE innovator.property (
  id varchar(32) PRIMARY KEY, config_id varchar(32), keyed_name varchar(128), name varchar(128),
  source_id varchar(32), data_type varchar(64), is_current char(1),
  label varchar(512), label_de varchar(512), label_fr varchar(512),
  default_value varchar(512), default_value_de varchar(512), default_value_fr varchar(512));
INSERT INTO innovator.property VALUES
  ('P_IT_LABEL', 'P_IT_LABEL', 'label', 'label', 'IT_ITEMTYPE', 'ml_string', '1', 'Label', 'Bezeichnung', 'Libellé', NULL, NULL, NULL),
  ('P_PR_LABEL', 'P_PR_LABEL', 'label', 'label', 'IT_PROPERTY', 'ml_string', '1', 'Label', 'Bezeichnung', 'Libellé', NULL, NULL, NULL),
  ('P_PR_DEFAULT', 'P_PR_DEFAULT', 'default_value', 'default_value', 'IT_PROPERTY', 'ml_string', '1', 'Default Value', 'Standardwert', 'Valeur par défaut', NULL, NULL, NULL),
  ('P_VA_LABEL', 'P_VA_LABEL', 'label', 'label', 'IT_VALUE', 'ml_string', '1', 'Label', 'Bezeichnung', 'Libellé', NULL, NULL, NULL),
  ('P_FV_LABEL', 'P_FV_LABEL', 'label', 'label', 'IT_FILTER_VALUE', 'ml_string', '1', 'Label', 'Bezeichnung', 'Libellé', NULL, NULL, NULL),
  ('P_FI_LABEL', 'P_FI_LABEL', 'label', 'label', 'IT_FIELD', 'ml_string', '1', 'Label', 'Bezeichnung', 'Libellé', NULL, NULL, NULL),
  ('P_PART_NUMBER', 'P_PART_NUMBER', 'item_number', 'item_number', 'IT_PART', 'string', '1', 'Part Number', 'Teilenummer', 'Numéro de pièce', NULL, NULL, NULL),
  ('P_PART_DESC', 'P_PART_DESC', 'description', 'description', 'IT_PART', 'ml_string', '1', 'Description', 'Beschreibung', 'Description', 'none', 'keine', 'aucune'),
  ('P_DOC_TITLE', 'P_DOC_TITLE', 'title', 'title', 'IT_DOCUMENT', 'string', '1', NULL, NULL, NULL, NULL, NULL, NULL);

CREATE TABLE innovator.packagedefinition (id varchar(32) PRIMARY KEY, name varchar(128));
INSERT INTO innovator.packagedefinition VALUES ('PD_CORE', 'Core'), ('PD_EXTRA', 'Extra');
CREATE TABLE innovator.packagegroup (id varchar(32) PRIMARY KEY, source_id varchar(32));
INSERT INTO innovator.packagegroup VALUES ('PG_CORE', 'PD_CORE'), ('PG_EXTRA', 'PD_EXTRA');
CREATE TABLE innovator.packageelement (id varchar(32) PRIMARY KEY, source_id varchar(32), element_id varchar(32));
INSERT INTO innovator.packageelement VALUES
  ('PE_PART', 'PG_CORE', 'IT_PART'), ('PE_COLORS', 'PG_CORE', 'L_COLORS'), ('PE_PART_FORM', 'PG_CORE', 'F_PART'),
  ('PE_DOCUMENT', 'PG_EXTRA', 'IT_DOCUMENT');

CREATE TABLE innovator.list (id varchar(32) PRIMARY KEY, config_id varchar(32), keyed_name varchar(128), name varchar(128), is_current char(1));
INSERT INTO innovator.list VALUES ('L_COLORS', 'L_COLORS', 'Colors', 'Colors', '1'), ('L_SIZES', 'L_SIZES', 'Sizes', 'Sizes', '1');
CREATE TABLE innovator.form (id varchar(32) PRIMARY KEY, config_id varchar(32), keyed_name varchar(128), name varchar(128), is_current char(1));
INSERT INTO innovator.form VALUES ('F_PART', 'F_PART', 'Part', 'Part', '1'), ('F_DOCUMENT', 'F_DOCUMENT', 'Document', 'Document', '1');
CREATE TABLE innovator.body (id varchar(32) PRIMARY KEY, source_id varchar(32));
INSERT INTO innovator.body VALUES ('B_PART', 'F_PART'), ('B_DOCUMENT', 'F_DOCUMENT');

CREATE TABLE innovator.value (
  id varchar(32) PRIMARY KEY, config_id varchar(32), keyed_name varchar(128), source_id varchar(32), is_current char(1),
  label varchar(512), label_de varchar(512), label_fr varchar(512));
INSERT INTO innovator.value VALUES
  ('V_RED', 'V_RED', 'Red', 'L_COLORS', '1', 'Red', 'Rot', 'Rouge'),
  ('V_RED_1', 'V_RED', 'Red', 'L_COLORS', '0', 'Red', 'Rot (alt)', 'Rouge (ancien)'),
  ('V_SMALL', 'V_SMALL', 'Small', 'L_SIZES', '1', 'Small', 'Klein', NULL),
  ('V_EMPTY', 'V_EMPTY', 'Empty', 'L_SIZES', '1', NULL, NULL, NULL);
CREATE TABLE innovator.filter_value (LIKE innovator.value);
INSERT INTO innovator.filter_value VALUES
  ('FV_RED', 'FV_RED', 'Red', 'L_COLORS', '1', 'Red', 'Rot', 'Rouge'),
  ('FV_LARGE', 'FV_LARGE', 'Large', 'L_SIZES', '1', 'Large', 'Groß', 'Grand');
CREATE TABLE innovator.field (LIKE innovator.value);
INSERT INTO innovator.field VALUES
  ('FL_NUMBER', 'FL_NUMBER', 'number', 'B_PART', '1', 'Number', 'Nummer', 'Numéro'),
  ('FL_TITLE', 'FL_TITLE', 'title', 'B_DOCUMENT', '1', 'Title', 'Titel', 'Titre');
